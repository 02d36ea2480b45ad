using BelsaRen.Utils;
using System;
using System.IO;
using Xunit;

namespace BelsaRen.Tests
{
    public class SevenZipUtilsTests
    {
        private static string NewTempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void UnzipUnpacksTheWebView2Runtime()
        {
            var dir = NewTempDir();
            SevenZipUtils.Unzip(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "WebView2Runtime.7z"), dir);

            Assert.Equal("webview2 runtime placeholder\n", File.ReadAllText(Path.Combine(dir, "msedgewebview2.exe")));
            Assert.Equal("resource\n", File.ReadAllText(Path.Combine(dir, "EBWebView", "resources.pak")));
        }

        [Fact]
        public void ZipThenUnzipGivesBackTheLogs()
        {
            var logs = NewTempDir();
            File.WriteAllText(Path.Combine(logs, "installer.log"), "installer");
            Directory.CreateDirectory(Path.Combine(logs, "old"));
            File.WriteAllText(Path.Combine(logs, "old", "installerError.log"), "error");
            var archive = Path.Combine(NewTempDir(), "logs.7z");
            var unpacked = NewTempDir();

            SevenZipUtils.Zip(logs, archive, true);
            SevenZipUtils.Unzip(archive, unpacked);

            Assert.Equal("installer", File.ReadAllText(Path.Combine(unpacked, "installer.log")));
            Assert.Equal("error", File.ReadAllText(Path.Combine(unpacked, "old", "installerError.log")));
        }
    }
}
