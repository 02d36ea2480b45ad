/*
 * Reply body parsed after a 200 status. It counts as delivered only when message equals "success",
 * ignoring case.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class FinderResponse
    {
        public FinderResponse() { }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("sc")]
        public int EventsNum { get; set; }
    }
}
