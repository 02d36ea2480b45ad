using Microsoft.Win32;

namespace BelsaRen.Utils
{
    public static class WebView2Utils
    {
        private const string ClientKey = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        public static bool IsWebView2Available()
        {
            var machineKey = OSInfoUtils.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\" + ClientKey : @"SOFTWARE\" + ClientKey;
            return HasVersion(Registry.LocalMachine, machineKey) || HasVersion(Registry.CurrentUser, @"Software\" + ClientKey);
        }

        private static bool HasVersion(RegistryKey root, string path)
        {
            using (var key = root.OpenSubKey(path))
            {
                var version = key?.GetValue("pv") as string;
                return !string.IsNullOrEmpty(version) && version != "0.0.0.0";
            }
        }
    }
}
