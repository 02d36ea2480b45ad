/*
 * Builds analytics events for installer download and install outcomes and passes them to
 * FinderSender. Each public sender puts its own fields in a JObject: durations rounded to whole
 * seconds, plus failure text where relevant. CreateFinderEvent then adds the device id and merges
 * in Config.WebCampaign when it is set. It also stamps the time in Unix milliseconds and
 * serializes the fields into the event's Params string. The senders do not wait for or inspect
 * anything SendEventAsync returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelsaRen.Common;
using BelsaRen.Finder;
using System;

namespace BelsaRen.Utils
{
    public static class FinderUtils
    {
        /// <summary>
        /// The first four constants are keys inside the JSON params; the five pc_* constants are
        /// event names.
        /// </summary>
        private const string DownloadTime = "download_time";
        private const string InstallTime = "install_time";
        private const string FailInfo = "fail_info";
        private const string DeviceUniqueId = "device_unique_id";
        private const string PcInstallStart = "pc_install_start";
        private const string PcInstallSuccess = "pc_install_success";
        private const string PcInstallCancel = "pc_install_cancel";
        private const string PcInstallFail = "pc_install_fail";
        private const string PcDownloadFail = "pc_download_fail";

        #region event

        public static void SendInstallStartEventAsync()
        {
            var finderEvent = CreateFinderEvent(PcInstallStart, null);
            FinderSender.SendEventAsync(finderEvent);
        }

        public static void SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            // Math.Round rounds halves to even by default, so 12.5 seconds is sent as 12 and 13.5
            // as 14.
            JObject jObj = new JObject
            {
                { DownloadTime, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTime, JToken.FromObject(Math.Round(installSeconds)) }
            };
            var finderEvent = CreateFinderEvent(PcInstallSuccess, jObj);

            FinderSender.SendEventAsync(finderEvent);
        }

        public static void SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            JObject jObj = new JObject
            {
                { DownloadTime, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTime, JToken.FromObject(Math.Round(installSeconds)) }
            };
            var finderEvent = CreateFinderEvent(PcInstallCancel, jObj);

            FinderSender.SendEventAsync(finderEvent);
        }

        public static void SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string failInfo)
        {
            JObject jObj = new JObject
            {
                { DownloadTime, JToken.FromObject(Math.Round(downloadSeconds)) },
                { InstallTime, JToken.FromObject(Math.Round(installSeconds)) },
                { FailInfo, JToken.FromObject(failInfo) }
            };
            var finderEvent = CreateFinderEvent(PcInstallFail, jObj);

            FinderSender.SendEventAsync(finderEvent);
        }

        public static void SendDownloadFailedEventAsync(string failInfo)
        {
            JObject jObj = new JObject
            {
                { FailInfo, JToken.FromObject(failInfo) }
            };
            var finderEvent = CreateFinderEvent(PcDownloadFail, jObj);

            FinderSender.SendEventAsync(finderEvent);
        }

        private static FinderEvent CreateFinderEvent(string eventName, JObject infos)
        {
            // The install-start event passes null, so an empty object is made here to hold the
            // device id.
            if (infos == null)
            {
                infos = new JObject();
            }

            // JObject.Add throws on a duplicate key; none of the senders puts device_unique_id in
            // its own object.
            infos.Add(DeviceUniqueId, FinderSender.GetSmBiosUuid());
            if (Config.WebCampaign != null)
            {
                JObject camJObj = JObject.FromObject(Config.WebCampaign);
                // With default merge settings, campaign properties are added next to the existing
                // ones, and a same-named simple value takes the campaign's value.
                infos.Merge(camJObj);
            }

            return new FinderEvent()
            {
                EventName = eventName,
                TimeStamp = GetTimeStamp(),
                Params = JsonConvert.SerializeObject(infos)
            };
        }

        private static long GetTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC; the cast drops the fraction, so 1234.9 ms
            // becomes 1234.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        #endregion
    }
}
