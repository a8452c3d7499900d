/*
 * Command-line sample that passes its four arguments to Installer.Setup, prints the returned bool,
 * and turns it into the process exit code.
 */
using System;

namespace DareInstallerDownload.Example
{
    /// <summary>
    /// Installer.Setup を呼び出し、その結果を表示するサンプルです。
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// 使い方: DareInstallerDownload.Example &lt;exePath&gt; &lt;applicationId&gt; &lt;serverUrl&gt; &lt;applicationName&gt;
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: DareInstallerDownload.Example <exePath> <applicationId> <serverUrl> <applicationName>");
                // Exit code 2 marks a wrong argument count. It is kept apart from 1, which means
                // Setup returned false.
                return 2;
            }

            // int.Parse throws FormatException when the second argument is not an integer, so such
            // input ends the process with an unhandled exception rather than an exit code.
            bool result = Installer.Setup(args[0], int.Parse(args[1]), args[2], args[3]);
            Console.WriteLine(result);
            return (result == true) ? 0 : 1;
        }
    }
}
