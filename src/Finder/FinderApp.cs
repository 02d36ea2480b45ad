/*
 * The header's app object, which serializes only the platform string under "platform".
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class App
    {
        public App(string platform)
        {
            Platform = platform;
        }

        [JsonProperty("platform")]
        public string Platform { get; }
    }
}
