using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A pack of voice commands (in categories), dialog questions and answers, text replacement
    /// rules and variables. Packs are saved in the settings file and exchanged with the server.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Pack
    {
        #region Fields

        /// <summary>
        /// Saved as the field, so loading a pack does not pass through the IsEnabled setter and
        /// leaves the saved states of its commands, questions and answers as they are.
        /// </summary>
        [JsonProperty("IsEnabled")]
        private bool isEnabled = true;

        #endregion

        #region Properties

        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Culture")]
        public string Culture { get; set; }

        [JsonProperty("Version")]
        public int Version { get; set; }

        [JsonProperty("Categories")]
        public ObservableCollection<PackCategory> Categories { get; set; }

        [JsonProperty("Questions")]
        public ObservableCollection<Question> Questions { get; set; }

        [JsonProperty("Answers")]
        public ObservableCollection<Answer> Answers { get; set; }

        [JsonProperty("Rules")]
        public ObservableCollection<Rule> Rules { get; set; }

        [JsonProperty("Variables")]
        public ObservableCollection<StaticVariable> Variables { get; set; }

        /// <summary>
        /// Setting it enables or disables every command, question and answer of the pack.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                foreach (var command in AllCommands)
                    command.IsEnabled = value;
                foreach (var question in Questions ?? Enumerable.Empty<Question>())
                    question.IsEnabled = value;
                foreach (var answer in Answers ?? Enumerable.Empty<Answer>())
                    answer.IsEnabled = value;
                SetIsEnabled(value);
            }
        }

        /// <summary>
        /// Number of commands, questions, answers, rules and variables.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                return AllCommands.Count()
                    + (Questions?.Count ?? 0)
                    + (Answers?.Count ?? 0)
                    + (Rules?.Count ?? 0)
                    + (Variables?.Count ?? 0);
            }
        }

        private IEnumerable<IxrelioCommand> AllCommands
        {
            get
            {
                return (Categories ?? Enumerable.Empty<PackCategory>())
                    .Where(category => category.Commands != null)
                    .SelectMany(category => category.Commands);
            }
        }

        #endregion

        public event EventHandler IsEnabledChanged;

        public Pack()
        {
            ID = Guid.NewGuid();
            Version = 1;
            Categories = new ObservableCollection<PackCategory>();
            Questions = new ObservableCollection<Question>();
            Answers = new ObservableCollection<Answer>();
            Rules = new ObservableCollection<Rule>();
            Variables = new ObservableCollection<StaticVariable>();
        }

        /// <summary>
        /// Takes the pack's state from its items: enabled when any command, question or answer is
        /// enabled. A pack without such items keeps its state.
        /// </summary>
        public void UpdateIsEnabled()
        {
            var states = AllCommands.Select(command => command.IsEnabled)
                .Concat((Questions ?? Enumerable.Empty<Question>()).Select(question => question.IsEnabled))
                .Concat((Answers ?? Enumerable.Empty<Answer>()).Select(answer => answer.IsEnabled))
                .ToList();
            if (states.Count > 0)
                SetIsEnabled(states.Any(state => state));
        }

        private void SetIsEnabled(bool value)
        {
            if (isEnabled == value)
                return;
            isEnabled = value;
            IsEnabledChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
