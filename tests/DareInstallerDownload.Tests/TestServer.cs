/*
 * HTTP helper for tests that picks a free loopback port and starts an HttpListener on it. A
 * background task answers exactly one request with the fixed status and UTF-8 body, recording the
 * path that was requested. Tests read RequestedPath after their client call returns, and Dispose
 * closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DareInstallerDownload.Tests
{
    /// <summary>
    /// ループバックの空きポートで一度だけ決まった応答を返す、テスト用の HTTP サーバーです。
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; }

        /// <summary>
        /// Stays null until the single request arrives.
        /// </summary>
        public string RequestedPath { get; private set; }

        public TestServer(int statusCode, string body)
        {
            Url = $"http://127.0.0.1:{FreePort()}";
            // HttpListener prefixes must end with a slash. Url keeps no trailing slash so callers
            // can append paths, and only the prefix gets one.
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(() =>
            {
                // Blocks this task until the first request; later requests get no answer from this
                // code.
                HttpListenerContext context = _listener.GetContext();
                // Set before the response is closed, so a client holding its response already has
                // the path recorded.
                RequestedPath = context.Request.Url.AbsolutePath;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = statusCode;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
        }

        /// <summary>
        /// 現在どこも使っていないポート番号を返します。
        /// </summary>
        internal static int FreePort()
        {
            // Binding to port 0 makes the operating system choose an unused port. Stop releases it
            // again so the HttpListener can take that number.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
