/*
 * The header's device block, which reads the OS version once at construction and serializes it as
 * os_version.
 */
using Newtonsoft.Json;
using BelsaRen.Utils;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Device
    {
        public Device()
        {
            OSVersion = SystemInfoUtils.GetOsVersion();
        }

        [JsonProperty("os_version")]
        public string OSVersion { get; }
    }
}
