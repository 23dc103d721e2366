using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A replacement applied to dictated text: Word is replaced with Replacement.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Rule
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Word")]
        public string Word { get; set; }

        [JsonProperty("Replacement")]
        public string Replacement { get; set; }

        public Rule()
        {
            ID = Guid.NewGuid();
        }

        public Rule(string word, string replacement)
            : this()
        {
            Word = word;
            Replacement = replacement;
        }
    }
}
