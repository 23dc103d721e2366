using System;
using System.Collections.Generic;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// An answer to add, update or remove. Old* hold the server's values of the fields that change
    /// and are null otherwise; IsRemoved only marks items in a viewed publication and is not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestAnswer
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("ActionsArray")]
        public List<CommandAction> ActionsArray { get; set; }

        [JsonProperty("OldActionsArray")]
        public List<CommandAction> OldActionsArray { get; set; }

        [JsonProperty("Connections")]
        public string Connections { get; set; }

        [JsonProperty("OldConnections")]
        public string OldConnections { get; set; }

        public bool IsRemoved { get; set; }
    }
}
