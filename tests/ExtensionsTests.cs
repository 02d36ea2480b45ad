using BelsaRen.Common;
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace BelsaRen.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ToShortFormatSizeGivesTheProgressLinesSizeText()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("512 B", 512d.ToShortFormatSize());
            Assert.Equal("1.5 KB", 1536d.ToShortFormatSize());
            Assert.Equal("2 MB", (2d * 1024 * 1024).ToShortFormatSize());
            Assert.Equal("1024 PB", Math.Pow(1024, 6).ToShortFormatSize());
        }
    }
}
