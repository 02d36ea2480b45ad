using Microsoft.Win32;
using System;

namespace BelsaRen.Utils
{
    public static class OSInfoUtils
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        /// <summary>
        /// 没有 manifest 的程序从 Environment.OSVersion 看到的 Windows 10 是 6.2，所以从注册表读取真实版本
        /// </summary>
        public static readonly Version OSVersion = GetRealOSVersion();

        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        public static bool IsWin7OrLater => OSVersion >= new Version(6, 1);

        public static bool IsWin10OrGreater => OSVersion.Major >= 10;

        public static bool IsArm64Platform()
        {
            // x86/x64 程序在 ARM64 上运行时被模拟，只有注册表里的系统环境变量是真实的架构
            using (var key = Registry.LocalMachine.OpenSubKey(EnvironmentKey))
            {
                return string.Equals(key?.GetValue("PROCESSOR_ARCHITECTURE") as string, "ARM64", StringComparison.OrdinalIgnoreCase);
            }
        }

        private static Version GetRealOSVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
            {
                if (key?.GetValue("CurrentMajorVersionNumber") is int major && key.GetValue("CurrentMinorVersionNumber") is int minor
                    && int.TryParse(key.GetValue("CurrentBuildNumber") as string, out var build))
                {
                    return new Version(major, minor, build);
                }
            }
            return Environment.OSVersion.Version;
        }
    }
}
