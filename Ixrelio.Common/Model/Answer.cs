using System;
using System.Collections.Generic;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// An answer of a pack's dialog. Its first step holds the reply texts, separated by "/". OldID
    /// is the source ID while a copied pack is re-linked and is not saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Answer : IAnswer, IQA
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("ActionsArray")]
        public List<CommandAction> ActionsArray { get; set; }

        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("Connections")]
        public string Connections { get; set; }

        public Guid? OldID { get; set; }

        public Answer()
        {
            ID = Guid.NewGuid();
            IsEnabled = true;
            ActionsArray = new List<CommandAction>();
        }
    }
}
