/*
 * Reads the local machine registry to work out which .NET Framework is installed. The main route
 * reads the "Release" value under NDP\v4\Full, which GetDotNetReleaseVersion turns into a version
 * string through a ladder of thresholds. When that value is missing, the fallback takes the last
 * subkey name under NDP, which IsDotNet4OrGreater also parses as a number. HasInstallKey only
 * tests whether a v4.6 key exists, at a path that depends on whether the OS is 64-bit.
 */
using log4net;
using BelsaRen.Utils;
using System;

namespace App.Dispatch
{
#pragma warning disable CA1416
    internal class DotNetChecker
    {
        public static bool IsDotNet4OrGreater()
        {
            string version = GetWhichFrameworkVersion();

            if (!string.IsNullOrEmpty(version))
            {
                // Substring(1) drops the first character of the subkey name, so "v4" parses to 4
                // and returns true, while "v3.5" gives 3.5 and returns false; a name that does not
                // parse gives false.
                if (double.TryParse(version.Substring(1), out var result))
                {
                    return result >= 4;
                }
            }
            return false;
        }

        public static bool IsDotNet462OrGreater()
        {
            // An empty machine name makes OpenRemoteBaseKey open the local hive; registry errors
            // are not caught here, so AddUrlAclForWin7 catches them.
            using (var registryKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, string.Empty).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
            {
                if (registryKey != null && registryKey.GetValue("Release") != null)
                {
                    // The cast expects an integer Release value; 394802 is the same threshold
                    // ReleaseRequestKeyToVersion maps to "4.6.2".
                    return (int)registryKey.GetValue("Release") >= 394802;
                }
                return false;
            }
        }

        public static bool HasInstallKey()
        {
            // Only the existence of the key matters; its values are never read.
            if (OSInfoUtils.Is64BitOperatingSystem)
            {
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\.NETFramework\\v4.6"))
                {
                    return registryKey != null;
                }
            }
            else
            {
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\.NETFramework\\v4.6"))
                {
                    return registryKey != null;
                }
            }
        }

        private static string GetWhichFrameworkVersion()
        {
            using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
            {
                // A missing NDP key or one with no subkeys leads to the empty-string return below.
                var versions = registryKey?.GetSubKeyNames();
                if (versions != null && versions.Length != 0)
                {
                    return versions[versions.Length - 1];
                }
            }
            return string.Empty;
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DotNetChecker));
        /// <summary>
        /// Returns a dotted version such as "4.6.2" when Release exists, otherwise a raw subkey
        /// name such as "v4" in a different format; any exception is logged and yields an empty
        /// string.
        /// </summary>
        public static string GetDotNetReleaseVersion()
        {
            try
            {
                using (var registryKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, string.Empty)
                    .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
                {
                    if (registryKey != null && registryKey.GetValue("Release") != null)
                    {
                        return ReleaseRequestKeyToVersion((int)registryKey.GetValue("Release"));
                    }
                    else
                    {
                        return GetWhichFrameworkVersion();
                    }
                }
            }
            catch (Exception e)
            {
                // just ignore this.
                _logger.Info("Get dot net version failed.", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Thresholds are tested highest first, so the first match wins: 400000 falls between
        /// 394802 and 460798 and gives "4.6.2", anything from 461308 up gives "4.7.1", and anything
        /// below 378389 gives "Unknown".
        /// </summary>
        private static string ReleaseRequestKeyToVersion(int releaseNumber)
        {
            if (releaseNumber >= 461308)
                return "4.7.1";
            if (releaseNumber >= 460798)
                return "4.7";
            if (releaseNumber >= 394802)
                return "4.6.2";
            if (releaseNumber >= 394254)
                return "4.6.1";
            if (releaseNumber >= 393295)
                return "4.6";
            if (releaseNumber >= 379893)
                return "4.5.2";
            if (releaseNumber >= 378675)
                return "4.5.1";
            if (releaseNumber >= 378389)
                return "4.5";
            return "Unknown";
        }
    }
#pragma warning restore CA1416
}
