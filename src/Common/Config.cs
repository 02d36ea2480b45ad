/*
 * Holds process-wide settings as static members: folders and log files under the roaming
 * application-data folder, an upload size limit, the assembly version, signer names and installer
 * download links. Each link property picks its demo constant or the production address on every
 * read, based on IsRunInDemo, so changing that flag affects later reads at once. WebCampaign,
 * IsRunInDemo and FinderEndpoint are mutable statics assigned at runtime. FinderSender reads
 * WebCampaign and the endpoint, and FinderHeader reads IsRunInDemo.
 */
using System;
using System.IO;
using System.Reflection;
using BelsaRen.Utils;
using Newtonsoft.Json;
using log4net;

namespace BelsaRen.Common
{
    public static class Config
    {
        /// <summary>
        /// Root of the paths below. Static initializers run in textual order, so LogsDir and the
        /// log file paths must stay declared after the field they combine, or Path.Combine receives
        /// null.
        /// </summary>
        public static readonly string AppDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelsaRen");

        public static readonly string LogsDir = Path.Combine(AppDir, "logs");

        /// <summary>
        /// 安装程序运行时产生的日志，包括安装成功的和安装失败的
        /// </summary>
        public static readonly string InstallerLogFile = Path.Combine(LogsDir, "installer.log");

        /// <summary>
        /// 只有安装失败的时候才会产生的日志
        /// </summary>
        public static readonly string InstallErrorLogFile = Path.Combine(LogsDir, "installerError.log");

        public static readonly long LogFileUploadSizeLimit = 524288; // 512 * 1024

        /// <summary>
        /// ToString(3) keeps only Major.Minor.Build, so a four-part assembly version loses its
        /// revision number. FinderSender passes this string to FinderHeader as app_version_name.
        /// </summary>
        public static readonly string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public const string SentryDsn = "https://PLACEHOLDER_KEY@sentry.pkgmirror.example/5";

        private static WebCampaign _webCampaign;

        /// <summary>
        /// Null until assigned. FinderSender reads its ID with a null check only until its distinct
        /// id is first cached, so a later assignment no longer changes the reported user id.
        /// </summary>
        public static WebCampaign WebCampaign { get => _webCampaign; set => _webCampaign = value; }

        public static readonly string[] DigitalSignatureSigners =
        {
            "nutsync",
            "NutDrive",
            "NutSync",
            "RenleniaWindowsUtils",
            "RenleniaWindowsWPF",
        };

        public const string WinFormsClientDownloadLink_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";

        private static bool _isRunInDemo = false;

        /// <summary>
        /// The link properties re-read this flag on every access, but FinderHeader reads it only
        /// once, when FinderSender builds its cached header.
        /// </summary>
        public static bool IsRunInDemo
        {
            get => _isRunInDemo;
            set => _isRunInDemo = value;
        }

        private static string _finderEndpoint = "https://mcs.ctobsnssdk.com/v2/event/json";

        /// <summary>
        /// FinderSender reads this on every send, so an assignment applies from the next request
        /// on.
        /// </summary>
        public static string FinderEndpoint
        {
            get => _finderEndpoint;
            set => _finderEndpoint = value;
        }

        /// <summary>
        /// Each link property below follows the same pattern: the demo constant when IsRunInDemo is
        /// true, otherwise the production address.
        /// </summary>
        public static string WinFormsClientDownloadLink =>
            IsRunInDemo ? WinFormsClientDownloadLink_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/RenleniaWindowsWinform_Full.exe";

        public const string WpfClientDownloadLink_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";

        public static string WpfClientDownloadLink =>
            IsRunInDemo ? WpfClientDownloadLink_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/RenleniaWindowsWPF_Full.exe";

        public const string WpfClientDownloadLink_ARM64_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";

        public static string WpfClientDownloadLink_ARM64 =>
            IsRunInDemo ? WpfClientDownloadLink_ARM64_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/RenleniaWindowsWPF_Full_ARM64.exe";

        public const string WebView2RuntimeDownloadLink_x64_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/WebView2Runtime-x64.7z";

        public static string WebView2RuntimeDownloadLink_x64 =>
            IsRunInDemo ? WebView2RuntimeDownloadLink_x64_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/WebView2Runtime-x64.7z";

        public const string WebView2RuntimeDownloadLink_x86_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/WebView2Runtime-x86.7z";

        public static string WebView2RuntimeDownloadLink_x86 =>
            IsRunInDemo ? WebView2RuntimeDownloadLink_x86_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/WebView2Runtime-x86.7z";

        public const string WebView2RuntimeDownloadLink_arm64_Demo =
            "https://pkg-cdn-demo.pkgmirror.example/static/exe/installer/WebView2Runtime-arm64.7z";

        public static string WebView2RuntimeDownloadLink_arm64 =>
            IsRunInDemo ? WebView2RuntimeDownloadLink_arm64_Demo : "https://pkg-cdn.pkgmirror.example/static/exe/installer/WebView2Runtime-arm64.7z";
    }
}
