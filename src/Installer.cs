/*
 * Synchronous counterpart of AsyncInstaller. Setup checks for the executable and optionally
 * prompts. InstallApplication then downloads, extracts and runs the installer on the calling
 * thread and waits for it to exit. Failures come back as false rather than exceptions. The temp
 * download and extraction folder are removed in a finally block once the installer has finished or
 * a step has failed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DareInstallerDownload
{
    /// <summary>
    /// 同期方式でインストールを行うクラスです。
    /// エラーはスローされず、true/falseを返します。
    /// </summary>
    public static class Installer
    {
        /// <summary>
        /// 指定のアプリケーションがインストール済みであるかを確認し、未インストールの場合はインストールを促します。
        /// 指定の実行ファイルが存在しない場合は最新のアプリケーションをダウンロードしインストールを行います。
        /// </summary>
        /// <param name="exePath">インストール済みであるかを確認する為の実行ファイルのパスです。</param>
        /// <param name="applicationId">ダウンロードするアプリケーションのIDです。</param>
        /// <param name="serverUrl">アプリケーションが存在するサーバの存在するURLです。</param>
        /// <param name="applicationName">インストールしているかどうかを尋ねる時に使用するアプリケーションの名前を指定します。</param>
        /// <returns>true:正常終了 false:失敗</returns>
        public static bool Setup(string exePath, int applicationId, string serverUrl, string applicationName)
        {
            if (Common.CheckInstallation(exePath) == false)
            {
                // An empty applicationName means install without asking, and a No answer returns
                // false.
                if ((string.IsNullOrEmpty(applicationName) == true) || (Common.ConfirmInstallation(applicationName) == true))
                {
                    if (InstallApplication(applicationId, serverUrl) == false)
                    {
                        return false;
                    }

                    // Checking the executable again makes an installer that exits without
                    // producing it count as a failure.
                    if (Common.CheckInstallation(exePath) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public static bool InstallApplication(int applicationId, string serverUrl)
        {
            string downloadedPath = string.Empty;
            string tempDirPath = string.Empty;

            try
            {
                if (Common.PrepareInstallation(applicationId, serverUrl, out downloadedPath, out tempDirPath, out string setupFilePath) == false)
                {
                    return false;
                }

                string installerPath = Path.Combine(tempDirPath, setupFilePath);
                if (File.Exists(installerPath) == false)
                {
                    return false;
                }

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = installerPath;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                // WaitForExit blocks until the installer ends, so the finally block only deletes
                // its files afterwards. The exit code is not examined.
                using (Process installer = Process.Start(startInfo))
                {
                    installer.WaitForExit();
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message + "\r\n" + exception.StackTrace);
                return false;
            }
            finally
            {
                Common.CleanUp(downloadedPath, tempDirPath);
            }

            return true;
        }
    }
}
