/*
 * Exercises Installer.Setup and AsyncInstaller.Setup on two outcomes. An existing exe path gives
 * true; a missing exe with an unreachable server gives false, and the async version must return
 * false rather than throw.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace DareInstallerDownload.Tests
{
    /// <summary>
    /// Installer と AsyncInstaller のテストです。MessageBox と ProgressWindow に届く前で止まる経路だけを通します。
    /// </summary>
    public class InstallerTests
    {
        [Fact]
        public void Setup_ReturnsTrueAtOnceWhenExeExists()
        {
            string exePath = Path.GetTempFileName();
            try
            {
                // Path.GetTempFileName creates an empty file, so the exe already exists. Nothing
                // is expected to listen on loopback port 1, so a true result shows Setup did not
                // need the server.
                Assert.True(Installer.Setup(exePath, 1, "http://127.0.0.1:1", "App"));
            }
            finally
            {
                // Removes the file Path.GetTempFileName created, even when the assertion fails.
                File.Delete(exePath);
            }
        }

        [Fact]
        public void Setup_ReturnsFalseWhenExeIsMissingAndInstallFails()
        {
            // The test takes this path as naming no file, so Setup has to reach the server at port
            // 1. That fails, and the result must be false.
            Assert.False(Installer.Setup(Common.GenerateTempFilePath(".exe"), 1, "http://127.0.0.1:1", ""));
        }

        [Fact]
        public async Task AsyncSetup_ReturnsTrueAtOnceWhenExeExists()
        {
            string exePath = Path.GetTempFileName();
            try
            {
                Assert.True(await new AsyncInstaller().Setup(exePath, 1, "http://127.0.0.1:1"));
            }
            finally
            {
                File.Delete(exePath);
            }
        }

        [Fact]
        public async Task AsyncSetup_ReturnsFalseInsteadOfThrowingWhenInstallFails()
        {
            Assert.False(await new AsyncInstaller().Setup(Common.GenerateTempFilePath(".exe"), 1, "http://127.0.0.1:1"));
        }
    }
}
