using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// A variable to add, update or remove. Old* hold the server's values of the fields that change
    /// and are null otherwise; IsRemoved only marks items in a viewed publication and is not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestVariable
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Key")]
        public string Key { get; set; }

        [JsonProperty("OldKey")]
        public string OldKey { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("OldValue")]
        public string OldValue { get; set; }

        public bool IsRemoved { get; set; }
    }
}
