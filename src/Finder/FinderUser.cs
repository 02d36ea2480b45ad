/*
 * User block of a message, holding the distinct id from FinderSender serialized as user_unique_id.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FinderUser
    {
        internal FinderUser(string uid)
        {
            UserUniqueId = uid;
        }

        [JsonProperty("user_unique_id")]
        public string UserUniqueId { get; }
    }
}
