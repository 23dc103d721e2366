using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// A question to add, update or remove. Old* hold the server's values of the fields that
    /// change and are null otherwise; IsRemoved only marks items in a viewed publication and is
    /// not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestQuestion
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("OldValue")]
        public string OldValue { get; set; }

        [JsonProperty("IsRoot")]
        public bool IsRoot { get; set; }

        [JsonProperty("OldIsRoot")]
        public bool? OldIsRoot { get; set; }

        [JsonProperty("Connections")]
        public string Connections { get; set; }

        [JsonProperty("OldConnections")]
        public string OldConnections { get; set; }

        public bool IsRemoved { get; set; }
    }
}
