/*
 * Header block of each analytics message, filled entirely in the constructor. With opt-in
 * serialization, only the JsonProperty members are written. AppChannel is never assigned, so it
 * serializes as null under Newtonsoft's default settings.
 */
using Newtonsoft.Json;
using BelsaRen.Common;
using BelsaRen.Utils;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderHeader
    {
        public FinderHeader(string versionName, string ip)
        {
            // Demo runs report 200000 and other runs report 200001. The value is fixed at
            // construction, and FinderSender builds only one header per process.
            AppId = Config.IsRunInDemo ? 200000 : 200001;
            AppName = "renlenia"; // App英文名
            AppVersionCode = 12302;
            AppVersionName = versionName;
            App = new App(Constants.Platform);
            Device = new Device();
            IP = ip;
        }

        [JsonProperty("app_id")]
        public int AppId { get; }

        [JsonProperty("app_name")]
        public string AppName { get; }

        [JsonProperty("app_channel")]
        public string AppChannel { get; }

        [JsonProperty("app_version_code")]
        public int AppVersionCode { get; }

        [JsonProperty("app_version_name")]
        public string AppVersionName { get; }

        [JsonProperty("app")]
        public App App { get; }

        [JsonProperty("device")]
        public Device Device { get; }

        [JsonProperty("ip")]
        public string IP { get; }
    }
}
