// A stand-in for the application distribution server, which cannot be had here.
// It serves what DareInstallerDownload asks of it from a folder holding <applicationId>/<version>.zip:
//   GET /common/applications/{applicationId}/latest-version -> {"version", "downloadPath", "setupFilePath"}
//   GET /files/{applicationId}/{version}.zip                 -> the zip's bytes
// Anything else, or an application with no zip, answers 404.
// Start: dotnet run --project stubs/AppServer -- <folder> http://127.0.0.1:5000/
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace DareInstallerDownload.Stubs
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: AppServer <folder> <prefix such as http://127.0.0.1:5000/>");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(args[1]);
            listener.Start();
            Console.WriteLine($"serving {args[0]} at {args[1]}");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(args[0], context);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// 一つの要求に応答します。
        /// </summary>
        private static void Answer(string folder, HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            context.Response.StatusCode = 404;
            if ((parts.Length < 3) || (int.TryParse(parts[parts.Length - 2], out int applicationId) == false))
            {
                return;
            }

            if ((parts.Length == 4) && (parts[0] == "common") && (parts[1] == "applications") && (parts[3] == "latest-version"))
            {
                string zipPath = LatestZip(folder, applicationId);
                string setupFilePath = (zipPath == null) ? null : FindSetupFile(zipPath);
                if (setupFilePath == null)
                {
                    return;
                }

                string version = Path.GetFileNameWithoutExtension(zipPath);
                string downloadPath = $"{context.Request.Url.GetLeftPart(UriPartial.Authority)}/files/{applicationId}/{Path.GetFileName(zipPath)}";
                Send(context, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { version, downloadPath, setupFilePath }));
            }
            else if ((parts.Length == 3) && (parts[0] == "files") && parts[2].EndsWith(".zip") &&
                Version.TryParse(Path.GetFileNameWithoutExtension(parts[2]), out _) &&
                File.Exists(Path.Combine(folder, parts[1], parts[2])))
            {
                Send(context, "application/zip", File.ReadAllBytes(Path.Combine(folder, parts[1], parts[2])));
            }
        }

        /// <summary>
        /// フォルダ内のzipのうち、名前がSystem.Versionとして最も大きいもののパスを返します。zipが無い場合はnullです。
        /// </summary>
        private static string LatestZip(string folder, int applicationId)
        {
            string applicationDir = Path.Combine(folder, applicationId.ToString());
            if (Directory.Exists(applicationDir) == false)
            {
                return null;
            }

            return Directory.GetFiles(applicationDir, "*.zip")
                .Where(path => Version.TryParse(Path.GetFileNameWithoutExtension(path), out _))
                .OrderByDescending(path => Version.Parse(Path.GetFileNameWithoutExtension(path)))
                .FirstOrDefault();
        }

        /// <summary>
        /// zip内で最初に見つかった".exe"で終わるエントリのパスを返します。無い場合はnullです。
        /// </summary>
        private static string FindSetupFile(string zipPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                return archive.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".exe"))?.FullName;
            }
        }

        private static void Send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
