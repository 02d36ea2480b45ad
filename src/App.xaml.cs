using App.Dispatch;
using BelsaRen.Common;
using BelsaRen.Utils;
using System;
using System.Web;
using System.Windows;

namespace BelsaRen
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogConfiguration.ConfigureLogging(Config.InstallerLogFile, Config.SentryDsn);

            // 下载页面会向 127.0.0.2 发一个请求，推广活动的 ID 在它的查询串里
            var url = await HttpListenerUtils.GetRenleniaWebRequestUrlAsync();
            if (!string.IsNullOrEmpty(url))
            {
                Config.WebCampaign = new WebCampaign { ID = HttpUtility.ParseQueryString(new Uri(url).Query)["id"] };
            }

            FinderUtils.SendInstallStartEventAsync();
        }
    }
}
