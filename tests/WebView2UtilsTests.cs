using BelsaRen.Utils;
using Microsoft.Win32;
using Xunit;

namespace BelsaRen.Tests
{
    public class WebView2UtilsTests
    {
        [Fact]
        public void AvailableOnlyWithTheClientKeyAndAVersion()
        {
            const string clientKey = @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            Registry.CurrentUser.DeleteSubKeyTree(clientKey, false);
            Assert.False(WebView2Utils.IsWebView2Available());
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(clientKey))
                {
                    Assert.False(WebView2Utils.IsWebView2Available());
                    key.SetValue("pv", "120.0.2210.91");
                }
                Assert.True(WebView2Utils.IsWebView2Available());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(clientKey, false);
            }
        }
    }
}
