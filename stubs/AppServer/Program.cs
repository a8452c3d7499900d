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
                Version version = LatestVersion(folder, applicationId);
                string setupFilePath = (version == null) ? null : FindSetupFile(ZipPath(folder, applicationId, version));
                if (setupFilePath == null)
                {
                    return;
                }

                string downloadPath = $"{context.Request.Url.GetLeftPart(UriPartial.Authority)}/files/{applicationId}/{version}.zip";
                Send(context, "application/json", JsonSerializer.SerializeToUtf8Bytes(
                    new { version = version.ToString(), downloadPath, setupFilePath }));
            }
            else if ((parts.Length == 3) && (parts[0] == "files") && parts[2].EndsWith(".zip") &&
                Version.TryParse(Path.GetFileNameWithoutExtension(parts[2]), out Version version) &&
                File.Exists(ZipPath(folder, applicationId, version)))
            {
                Send(context, "application/zip", File.ReadAllBytes(ZipPath(folder, applicationId, version)));
            }
        }

        /// <summary>
        /// フォルダ内のzipのうち、System.Versionとして最も大きいバージョンを返します。zipが無い場合はnullです。
        /// </summary>
        private static Version LatestVersion(string folder, int applicationId)
        {
            string applicationDir = Path.Combine(folder, applicationId.ToString());
            if (Directory.Exists(applicationDir) == false)
            {
                return null;
            }

            return Directory.GetFiles(applicationDir, "*.zip")
                .Select(path => Version.TryParse(Path.GetFileNameWithoutExtension(path), out Version version) ? version : null)
                .Where(version => version != null)
                .Max();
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

        private static string ZipPath(string folder, int applicationId, Version version)
        {
            return Path.Combine(folder, applicationId.ToString(), $"{version}.zip");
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
