/*
 * Shared helpers for both installers: an existence check for the executable, a Yes/No prompt, and
 * a preparation step. That step asks the server for the latest package, downloads it through a
 * modal ProgressWindow into a unique temp .zip, and extracts it into a unique temp directory.
 * PrepareInstallation returns the paths it created through out parameters, and callers pass them
 * to CleanUp whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace DareInstallerDownload
{
    /// <summary>
    /// 内部で使用する共通の処理を実装するクラスです。
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// 指定のアプリケーションがインストール済みであるかどうかを確認します。
        /// </summary>
        /// <param name="exePath">インストールされているかどうかを確認するための実行ファイルのパスです。</param>
        /// <returns>true:インストール済み false:未インストール</returns>
        internal static bool CheckInstallation(string exePath)
        {
            return File.Exists(exePath);
        }

        /// <summary>
        /// 指定のアプリケーションのインストールを促すメッセージを表示します。
        /// </summary>
        /// <param name="applicationName">インストールしているかどうかを尋ねる時に使用するアプリケーションの名前を指定します。</param>
        /// <returns>true:実行を継続 false:処理中断</returns>
        internal static bool ConfirmInstallation(string applicationName)
        {
            return (MessageBox.Show($"このコマンドを実行するためには、{applicationName}が必要です。\n" +
                $"このマシンには{applicationName}がインストールされていません。\n" +
                $"{applicationName}をインストールしますか？",
                "確認",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes);
        }

        internal static bool PrepareInstallation(int applicationId, string serverUrl,
            out string downloadedPath, out string tempDirPath, out string setupFilePath)
        {
            downloadedPath = string.Empty;
            tempDirPath = string.Empty;
            setupFilePath = string.Empty;

            try
            {
                WebApi.ResultVersion resultVersion = WebApi.GetLatestVersion(applicationId, serverUrl);
                // A null result from GetLatestVersion, meaning the request failed, or a missing
                // path field stops here before any temp path is chosen, so both out paths stay
                // empty.
                if ((string.IsNullOrEmpty(resultVersion?.downloadPath)) ||
                    (string.IsNullOrEmpty(resultVersion?.setupFilePath)))
                {
                    return false;
                }
                setupFilePath = resultVersion.setupFilePath;

                downloadedPath = GenerateTempFilePath(".zip");
                // ShowDialog blocks until the window closes itself after the download ends or
                // fails. Success is then judged only by whether the target file exists.
                var progressWindow = new ProgressWindow(resultVersion.downloadPath, downloadedPath, "ダウンロードしています...");
                progressWindow.ShowDialog();
                if (File.Exists(downloadedPath) == false)
                {
                    return false;
                }

                tempDirPath = GenerateTempDirPath();
                // The setup path comes from the server, and its resolved form must stay inside the
                // extraction directory. A setupFilePath of ..\x.exe, for example, resolves beside
                // tempDirPath, fails the prefix test and returns false. Appending the separator
                // stops a sibling folder whose name merely starts with the same GUID from passing.
                string setupFullPath = Path.GetFullPath(Path.Combine(tempDirPath, setupFilePath));
                if (setupFullPath.StartsWith(tempDirPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }

                // The extraction creates the directory itself. Any exception here is traced and
                // turned into false, and tempDirPath stays set so CleanUp can still remove it.
                ZipFile.ExtractToDirectory(downloadedPath, tempDirPath);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message + "\r\n" + exception.StackTrace);
                return false;
            }

            return true;
        }

        internal static void CleanUp(string downloadedPath, string tempDirPath)
        {
            // Each deletion is tried separately and its errors are ignored, so a locked file does
            // not stop the directory removal or break the caller's finally block.
            if ((string.IsNullOrEmpty(downloadedPath) == false) && (File.Exists(downloadedPath) == true))
            {
                try
                {
                    File.Delete(downloadedPath);
                }
                catch
                {
                }
            }
            if ((string.IsNullOrEmpty(tempDirPath) == false) && (Directory.Exists(tempDirPath) == true))
            {
                try
                {
                    Directory.Delete(tempDirPath, true);
                }
                catch
                {
                }
            }
        }

        internal static string GenerateTempFilePath(string suffix = "")
        {
            string tempFilePath;

            // New 32-character GUID names are drawn until none matches an existing file in the
            // temp folder. Nothing is created here.
            do
            {
                string name = GenerateName();
                tempFilePath = Path.Combine(Path.GetTempPath(), name + suffix);
            }
            while (File.Exists(tempFilePath));

            return tempFilePath;
        }

        internal static string GenerateTempDirPath()
        {
            string tempDirPath;

            do
            {
                string name = GenerateName();
                tempDirPath = Path.Combine(Path.GetTempPath(), name);
            }
            while (Directory.Exists(tempDirPath));

            return tempDirPath;
        }

        private static string GenerateName()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
