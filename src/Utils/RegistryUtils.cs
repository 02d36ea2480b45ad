using log4net;
using Microsoft.Win32;
using System;

namespace BelsaRen.Utils
{
    public static class RegistryUtils
    {
        private const string RenleniaKey = @"Software\Renlenia";
        private const string UserUniqueIdName = "UserUniqueId";
        private const string BrowserEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private const int IE11EdgeMode = 11001;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(RegistryUtils));

        public static string GetUserUniqueId()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RenleniaKey))
            {
                return key?.GetValue(UserUniqueIdName) as string;
            }
        }

        public static void SetUserUniqueId(string id)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RenleniaKey))
            {
                key.SetValue(UserUniqueIdName, id);
            }
        }

        public static bool TrySetRenleniaIEEmulation()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(BrowserEmulationKey))
                {
                    key.SetValue("Renlenia.exe", IE11EdgeMode, RegistryValueKind.DWord);
                }
                return true;
            }
            catch (Exception e)
            {
                m_logger.Warn("Set Renlenia IE emulation failed.", e);
                return false;
            }
        }
    }
}
