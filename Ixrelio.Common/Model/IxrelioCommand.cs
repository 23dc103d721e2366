using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model.Comparers;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A voice command of a pack category. ServerCommand holds the server's copy of the command
    /// while an update is offered; it is not saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class IxrelioCommand : IIxrelioCommand
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Order")]
        public int Order { get; set; }

        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("State")]
        public CommandState State { get; set; }

        [JsonProperty("Phrases")]
        public List<string> Phrases { get; set; }

        [JsonProperty("Actions")]
        public ObservableCollection<CommandAction> Actions { get; set; }

        public IxrelioCommand ServerCommand { get; set; }

        public IxrelioCommand()
        {
            ID = Guid.NewGuid();
            IsEnabled = true;
            Phrases = new List<string>();
            Actions = new ObservableCollection<CommandAction>();
        }

        /// <summary>
        /// Same ID, same phrases in the same order and equal steps. Order, state and IsEnabled are
        /// not compared, so a local command equals its unchanged server copy.
        /// </summary>
        public bool Equals(IxrelioCommand other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ID == other.ID
                && (Phrases ?? new List<string>()).SequenceEqual(other.Phrases ?? new List<string>())
                && (Actions ?? new ObservableCollection<CommandAction>()).SequenceEqual(other.Actions ?? new ObservableCollection<CommandAction>(), CommandActionEqualityComparer.Instance);
        }
    }
}
