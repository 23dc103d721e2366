using System;
using System.Collections.Generic;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// A command to add, update or remove. Old* hold the server's values of the fields that change
    /// and are null otherwise; IsRemoved only marks items in a viewed publication and is not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestCommand
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Order")]
        public int Order { get; set; }

        [JsonProperty("OldOrder")]
        public int? OldOrder { get; set; }

        [JsonProperty("Phrases")]
        public List<string> Phrases { get; set; }

        [JsonProperty("OldPhrases")]
        public List<string> OldPhrases { get; set; }

        [JsonProperty("Actions")]
        public List<CommandAction> Actions { get; set; }

        [JsonProperty("OldActions")]
        public List<CommandAction> OldActions { get; set; }

        public bool IsRemoved { get; set; }
    }
}
