using App.Dispatch;
using BelsaRen.Common;
using log4net;
using System;
using System.IO;
using Xunit;

namespace BelsaRen.Tests
{
    public class LogConfigurationTests
    {
        [Fact]
        public void InfoGoesToTheFileOnlyAndErrorsAlsoToSentry()
        {
            var logFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "installer.log");
            using (var sentry = new TestServer(200))
            {
                LogConfiguration.ConfigureLogging(logFile, "http://publickey@127.0.0.1:" + sentry.Port + "/5");
                var log = LogManager.GetLogger(typeof(LogConfigurationTests));
                log.Info("download started");
                log.Error("install failed", new InvalidOperationException("exit code 1603"));

                var received = sentry.Next();
                Assert.Equal("/api/5/store/", received.Path);
                Assert.Contains("publickey", received.Headers["X-Sentry-Auth"]);
                Assert.Contains("install failed", received.Body);
                Assert.Contains("exit code 1603", received.Body);
                Assert.Null(sentry.Next(500));
            }
            var text = File.ReadAllText(logFile);
            Assert.Contains("download started", text);
            Assert.Contains("install failed", text);
        }

        [Fact]
        public void TryReadFilteredLinesDropsTheExcludedPrefixes()
        {
            var setupLog = Path.GetTempFileName();
            File.WriteAllLines(setupLog, new[] { "--hidden start", "copy failed", "--Only-Once x", "--delay-start 5", "rollback" });

            Assert.True(LogConfiguration.TryReadFilteredLines(setupLog, out var filtered));
            Assert.Equal("copy failed\r\nrollback\r\n", filtered);
            Assert.False(LogConfiguration.TryReadFilteredLines(setupLog + ".missing", out _));
        }
    }
}
