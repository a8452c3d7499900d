/*
 * Checks that Common.CleanUp removes both a downloaded zip file and a temporary folder. The folder
 * holds a nested subfolder with a file, so the test passes only if the nested content is deleted
 * too.
 */
using System.IO;
using Xunit;

namespace DareInstallerDownload.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CleanUp_DeletesTheZipAndTheExtractedFolder()
        {
            string downloadedPath = Common.GenerateTempFilePath(".zip");
            File.WriteAllText(downloadedPath, "zip");
            string tempDirPath = Common.GenerateTempDirPath();
            Directory.CreateDirectory(Path.Combine(tempDirPath, "sub"));
            File.WriteAllText(Path.Combine(tempDirPath, "sub", "setup.exe"), "exe");

            Common.CleanUp(downloadedPath, tempDirPath);

            Assert.False(File.Exists(downloadedPath));
            Assert.False(Directory.Exists(tempDirPath));
        }
    }
}
