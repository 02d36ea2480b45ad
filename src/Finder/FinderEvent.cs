/*
 * One analytics event inside a message's events list. Params is written as a JSON string, not as a
 * nested object.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderEvent
    {
        [JsonProperty("event_name")]
        public string EventName { get; set; }

        [JsonProperty("time_stamp")]
        public long TimeStamp { get; set; }

        [JsonProperty("params")]
        public string Params { get; set; }
    }
}
