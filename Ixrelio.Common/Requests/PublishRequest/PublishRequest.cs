using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// Sends the changes of a pack for review, signed with the user's session.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequest
    {
        [JsonProperty("Pack")]
        public PublishRequestPack Pack { get; set; }

        [JsonProperty("UserID")]
        public Guid UserID { get; set; }

        [JsonProperty("Session")]
        public string Session { get; set; }
    }
}
