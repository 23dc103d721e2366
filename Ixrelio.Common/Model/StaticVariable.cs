using System;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A variable with a fixed value, defined in a pack or taken from a matched phrase.
    /// Description only labels the variable in autocomplete and is not saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StaticVariable : IVariable
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Key")]
        public string Key { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        public string Description { get; set; }

        public StaticVariable()
        {
            ID = Guid.NewGuid();
        }

        public StaticVariable(string key, string value)
            : this()
        {
            Key = key;
            Value = value;
        }

        public StaticVariable(string key, string value, string description)
            : this(key, value)
        {
            Description = description;
        }
    }
}
