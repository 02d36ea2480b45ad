/*
 * Top-level JSON body posted by FinderSender, made of user, header and events. SendEventAsync
 * fills it with a single event per message.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderMessage
    {
        public FinderMessage() { }

        [JsonProperty("user")]
        public FinderUser User { get; set; }

        [JsonProperty("header")]
        public FinderHeader Header { get; set; }

        [JsonProperty("events")]
        public ICollection<FinderEvent> Events { get; set; }
    }
}
