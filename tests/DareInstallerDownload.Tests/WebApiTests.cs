/*
 * Tests WebApi.GetLatestVersion against a TestServer. It must request
 * /common/applications/{id}/latest-version under the given URL and map the JSON fields into
 * ResultVersion. When nothing answers, it must return null instead of throwing.
 */
using Xunit;

namespace DareInstallerDownload.Tests
{
    public class WebApiTests
    {
        [Fact]
        public void GetLatestVersion_ReadsTheServersAnswer()
        {
            using (var server = new TestServer(200,
                "{\"version\":\"1.2.0\",\"downloadPath\":\"http://example.invalid/1.2.0.zip\",\"setupFilePath\":\"setup.exe\"}"))
            {
                WebApi.ResultVersion result = WebApi.GetLatestVersion(3, server.Url);

                // The id 3 passed in must appear as the path segment before latest-version.
                Assert.Equal("/common/applications/3/latest-version", server.RequestedPath);
                Assert.Equal("1.2.0", result.version);
                Assert.Equal("http://example.invalid/1.2.0.zip", result.downloadPath);
                Assert.Equal("setup.exe", result.setupFilePath);
            }
        }

        [Fact]
        public void GetLatestVersion_ReturnsNullWhenNothingListens()
        {
            // FreePort closes its socket before returning, so nothing listens on that port and the
            // connection fails.
            Assert.Null(WebApi.GetLatestVersion(3, $"http://127.0.0.1:{TestServer.FreePort()}"));
        }
    }
}
