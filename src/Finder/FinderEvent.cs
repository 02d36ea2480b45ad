using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderEvent
    {
        [JsonProperty("event_name")]
        public string EventName { get; }

        [JsonProperty("params")]
        public Dictionary<string, string> Params { get; }
    }
}
