using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// A rule to add, update or remove. Old* hold the server's values of the fields that change and
    /// are null otherwise; IsRemoved only marks items in a viewed publication and is not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestRule
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Word")]
        public string Word { get; set; }

        [JsonProperty("OldWord")]
        public string OldWord { get; set; }

        [JsonProperty("Replacement")]
        public string Replacement { get; set; }

        [JsonProperty("OldReplacement")]
        public string OldReplacement { get; set; }

        public bool IsRemoved { get; set; }
    }
}
