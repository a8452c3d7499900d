/*
 * Modal window that downloads one URL to a local file while showing progress, then closes itself.
 * The caller learns the outcome only from whether the file exists after ShowDialog returns. The
 * constructor stores the source and target, and the Loaded handler starts an asynchronous
 * WebClient download. The progress and completion events then update the bar and close the window.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace DareInstallerDownload
{
    /// <summary>
    /// 進捗額表示をするウィンドウです。
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public double Progress
        {
            set
            {
                // Values are clamped to the bar's range, so 120 becomes Maximum and -5 becomes
                // Minimum.
                double adjustedValue = Math.Min(Math.Max(value, this.progressBar.Minimum), this.progressBar.Maximum);
                progressBar.Value = adjustedValue;
            }
        }

        private string _downloadUrl = string.Empty;
        private string _downloadedPath = string.Empty;

        public ProgressWindow(string downloadUrl, string downloadedPath, string caption)
        {
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentNullException(nameof(downloadUrl));
            }

            if (string.IsNullOrEmpty(downloadedPath))
            {
                throw new ArgumentNullException(nameof(downloadedPath));
            }

            _downloadUrl = downloadUrl;
            _downloadedPath = downloadedPath;

            InitializeComponent();

            label.Content = caption;
            this.Loaded += ProgressWindow_Loaded;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri downloadUri = new Uri(_downloadUrl);
                WebClient downloadClient = new WebClient();

                // Opening a read stream first makes an unreachable URL throw here. The offline
                // message is then shown and the window closes before any download starts.
                // Otherwise the probe stream is disposed once DownloadFileAsync has been started.
                using (downloadClient.OpenRead(downloadUri))
                {
                    downloadClient.DownloadProgressChanged += downloadClient_DownloadProgressChanged;
                    downloadClient.DownloadFileCompleted += downloadClient_DownloadFileCompletedAsync;
                    downloadClient.DownloadFileAsync(downloadUri, _downloadedPath);
                }
            }
            catch
            {
                MessageBox.Show("オフラインのため、ダウンロードができません。\r\n" +
                    "オンラインでダウンロードを行ってください。",
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);

                Close();
            }
        }

        private void downloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        private async void downloadClient_DownloadFileCompletedAsync(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                Progress = 100;
                // The one-second pause keeps the full bar visible before Close ends the caller's
                // ShowDialog.
                await Task.Delay(1000);
            }
            else
            {
                MessageBox.Show("ダウンロードに失敗しました。",
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            Close();
        }
    }
}
