using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A named group of commands inside a pack. IsExpanded is the editor's view state and is not
    /// saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PackCategory
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Order")]
        public int Order { get; set; }

        [JsonProperty("Commands")]
        public ObservableCollection<IxrelioCommand> Commands { get; set; }

        public bool IsExpanded { get; set; }

        public PackCategory()
        {
            ID = Guid.NewGuid();
            Commands = new ObservableCollection<IxrelioCommand>();
        }
    }
}
