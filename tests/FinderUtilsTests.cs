using BelsaRen.Common;
using BelsaRen.Utils;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Xunit;

namespace BelsaRen.Tests
{
    public class FinderUtilsTests
    {
        [Fact]
        public void InstallFailEventArrivesAsOnePostWithHeaderAndParams()
        {
            using (var server = new TestServer(200))
            {
                Config.FinderEndpoint = server.Url;
                FinderUtils.SendInstallFailEventAsync(12.4, 3.6, "boom");

                var request = server.Next();
                Assert.Equal("POST", request.Method);
                Assert.False(string.IsNullOrEmpty(request.Headers["X-MCS-AppKey"]));
                var message = JObject.Parse(request.Body);
                var finderEvent = Assert.Single((JArray)message["events"]);
                Assert.Equal("pc_install_fail", (string)finderEvent["event_name"]);
                Assert.True((long)finderEvent["time_stamp"] > 0);
                var parameters = JObject.Parse((string)finderEvent["params"]);
                Assert.Equal(12, (int)parameters["download_time"]);
                Assert.Equal(4, (int)parameters["install_time"]);
                Assert.Equal("boom", (string)parameters["fail_info"]);
                Assert.NotNull(parameters["device_unique_id"]);
                var header = message["header"];
                Assert.Equal(200001, (int)header["app_id"]);
                Assert.Equal(Config.AppVersion, (string)header["app_version_name"]);
                Assert.Equal(Constants.Platform, (string)header["app"]["platform"]);
                Assert.False(string.IsNullOrEmpty((string)header["device"]["os_version"]));
                Assert.False(string.IsNullOrEmpty((string)message["user"]["user_unique_id"]));
                Assert.Null(server.Next(1000));
            }
        }

        [Fact]
        public void OverFrequencyIsSentAgainButBadRequestIsNot()
        {
            using (var server = new TestServer(429, 200))
            {
                Config.FinderEndpoint = server.Url;
                FinderUtils.SendDownloadFailedEventAsync("first");
                Assert.Contains("first", server.Next().Body);
                Assert.Contains("first", server.Next().Body);
            }
            using (var server = new TestServer(429))
            {
                Config.FinderEndpoint = server.Url;
                FinderUtils.SendDownloadFailedEventAsync("rejected");
                var watch = Stopwatch.StartNew();
                for (var sent = 0; sent < 4; sent++)
                {
                    Assert.NotNull(server.Next());
                }
                Assert.True(watch.ElapsedMilliseconds >= 2500, "resent without delay");
                Assert.Null(server.Next(2000));
            }
            using (var server = new TestServer(400))
            {
                Config.FinderEndpoint = server.Url;
                FinderUtils.SendDownloadFailedEventAsync("second");
                Assert.Contains("second", server.Next().Body);
                Assert.Null(server.Next(1000));
            }
        }
    }
}
