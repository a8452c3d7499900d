/*
 * Fetches an application's latest-version record from a web server as JSON, deserializes it into
 * ResultVersion, and returns null on any failure.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace DareInstallerDownload
{
    internal static class WebApi
    {
        /// <summary>
        /// Each field is filled from the JSON member of the same name.
        /// </summary>
        [DataContract]
        internal class ResultVersion
        {
            [DataMember]
            public string version = "";
            [DataMember]
            public string downloadPath = "";
            [DataMember]
            public string setupFilePath = "";
        }

        /// <summary>
        /// サーバーへのタイムアウトの時間(ms)を指定できます。
        /// </summary>
        public static int ServerTimeout { get; set; } = 5000;

        /// <summary>
        /// サーバーに対する接続制限数
        /// </summary>
        public static int ConnectionLimit { get; set; } = 2;

        /// <summary>
        /// アプリケーションの最新版のバージョンと、ダウンロード先のパスを取得します。
        /// </summary>
        /// <param name="applicationId">アプリケーションID</param>
        /// <param name="serverUrl">サーバーのURL</param>
        /// <returns>アプリケーションの最新版のバージョンと、ダウンロード先のパスを含むオブジェクト</returns>
        internal static ResultVersion GetLatestVersion(int applicationId, string serverUrl)
        {
            // 同時接続数の制限
            ServicePointManager.DefaultConnectionLimit = ConnectionLimit;

            ResultVersion result = null;

            try
            {
                // The connection limit set just above applies to the whole process. The request
                // path is built by plain interpolation, so a serverUrl ending in a slash produces
                // a doubled slash.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                    $"{serverUrl}/common/applications/{applicationId}/latest-version");
                request.Timeout = ServerTimeout;
                request.Method = "GET";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    var serializer = new DataContractJsonSerializer(typeof(ResultVersion));
                    result = (ResultVersion)serializer.ReadObject(stream);
                }
            }
            catch
            {
            }

            // Timeouts, error status codes thrown by GetResponse and malformed JSON all leave
            // result null, which PrepareInstallation treats as failure.
            return result;
        }
    }
}
