/*
 * Checks whether an application's executable exists and, if not, optionally asks the user, then
 * downloads, unpacks and runs its installer, returning the result as a Task<bool>.
 * Common.PrepareInstallation does the download and extraction on the calling thread. Only the
 * blocking installer run is moved to a worker thread through Task.Run. Temporary files are removed
 * in a finally block after the installer exits or any step fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace DareInstallerDownload
{
    /// <summary>
    /// 非同期方式でインストールを行うクラスです。
    /// </summary>
    public class AsyncInstaller
    {
        /// <summary>
        /// 指定のアプリケーションがインストール済みであるかを確認し、未インストールの場合はインストールを促します。
        /// 指定の実行ファイルが存在しない場合は最新のアプリケーションをダウンロードしインストールを行います。
        /// </summary>
        /// <param name="exePath">インストール済みであるかを確認する為の実行ファイルのパスです。</param>
        /// <param name="applicationId">ダウンロードするアプリケーションのIDです。</param>
        /// <param name="serverUrl">アプリケーションが存在するサーバの存在するURLです。</param>
        /// <param name="applicationName">インストールしているかどうかを尋ねる時に使用するアプリケーションの名前を指定します。</param>
        /// <returns>true:正常終了 false:処理失敗</returns>
        public async Task<bool> Setup(string exePath, int applicationId, string serverUrl, string applicationName = "")
        {
            if (Common.CheckInstallation(exePath))
            {
                return true;
            }

            // An empty name skips the prompt and installs straight away, while a No answer ends
            // with false.
            if ((string.IsNullOrEmpty(applicationName) == false) && (Common.ConfirmInstallation(applicationName) == false))
            {
                return false;
            }

            // The executable is checked again after installing, so an installer that exits without
            // creating it still yields false. This check is skipped when installation itself
            // failed.
            return ((await InstallApplication(applicationId, serverUrl) == true) && (Common.CheckInstallation(exePath) == true));
        }

        private async Task<bool> InstallApplication(int applicationId, string serverUrl)
        {
            string downloadedPath = string.Empty;
            string tempDirPath = string.Empty;
            string installerPath;

            try
            {
                // PrepareInstallation shows a modal progress window, so it runs here on the
                // calling thread. Its out paths may already be set when it fails, and the finally
                // block uses them to delete partial files.
                if (Common.PrepareInstallation(applicationId, serverUrl, out downloadedPath, out tempDirPath, out string setupFilePath) == false)
                {
                    return false;
                }

                installerPath = Path.Combine(tempDirPath, setupFilePath);
                return await Task.Run(() => LaunchInstaller(installerPath));
            }
            catch
            {
                return false;
            }
            finally
            {
                Common.CleanUp(downloadedPath, tempDirPath);
            }
        }

        private bool LaunchInstaller(string installerPath)
        {
            if (File.Exists(installerPath) == false)
            {
                return false;
            }

            var startInfo = new ProcessStartInfo()
            {
                FileName = installerPath,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            // The installer's exit code is not read, so success is judged only by the file check
            // in Setup.
            using (var installerProcess = new Process())
            {
                installerProcess.StartInfo = startInfo;
                installerProcess.Start();
                installerProcess.WaitForExit();
            }

            return true;
        }
    }
}
