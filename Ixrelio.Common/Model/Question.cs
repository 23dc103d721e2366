using System;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A question of a pack's dialog. Value holds the phrases, separated by "/". OldID is the
    /// source ID while a copied pack is re-linked and is not saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Question : IQuestion, IQA
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("IsRoot")]
        public bool IsRoot { get; set; }

        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("Connections")]
        public string Connections { get; set; }

        public Guid? OldID { get; set; }

        public Question()
        {
            ID = Guid.NewGuid();
            IsEnabled = true;
        }
    }
}
