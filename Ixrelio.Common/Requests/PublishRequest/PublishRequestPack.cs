using System;
using System.Linq;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// The changes of a pack: items to add or update and items to remove. A publication keeps it
    /// as JSON in its Value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestPack
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Categories")]
        public PublishRequestCategory[] Categories { get; set; }

        [JsonProperty("CategoriesToRemove")]
        public PublishRequestCategory[] CategoriesToRemove { get; set; }

        [JsonProperty("CommandsToRemove")]
        public PublishRequestCommand[] CommandsToRemove { get; set; }

        [JsonProperty("Questions")]
        public PublishRequestQuestion[] Questions { get; set; }

        [JsonProperty("QuestionsToRemove")]
        public PublishRequestQuestion[] QuestionsToRemove { get; set; }

        [JsonProperty("Answers")]
        public PublishRequestAnswer[] Answers { get; set; }

        [JsonProperty("AnswersToRemove")]
        public PublishRequestAnswer[] AnswersToRemove { get; set; }

        [JsonProperty("Rules")]
        public PublishRequestRule[] Rules { get; set; }

        [JsonProperty("RulesToRemove")]
        public PublishRequestRule[] RulesToRemove { get; set; }

        [JsonProperty("Variables")]
        public PublishRequestVariable[] Variables { get; set; }

        [JsonProperty("VariablesToRemove")]
        public PublishRequestVariable[] VariablesToRemove { get; set; }

        public PublishRequestPack()
        {
            Categories = new PublishRequestCategory[0];
            CategoriesToRemove = new PublishRequestCategory[0];
            CommandsToRemove = new PublishRequestCommand[0];
            Questions = new PublishRequestQuestion[0];
            QuestionsToRemove = new PublishRequestQuestion[0];
            Answers = new PublishRequestAnswer[0];
            AnswersToRemove = new PublishRequestAnswer[0];
            Rules = new PublishRequestRule[0];
            RulesToRemove = new PublishRequestRule[0];
            Variables = new PublishRequestVariable[0];
            VariablesToRemove = new PublishRequestVariable[0];
        }

        /// <summary>
        /// Number of items added, updated or removed: categories (each with its commands),
        /// commands, questions, answers, rules and variables.
        /// </summary>
        public int ChangesCount
        {
            get
            {
                return Count(Categories) + (Categories ?? new PublishRequestCategory[0]).Sum(category => Count(category?.Commands))
                    + Count(CategoriesToRemove) + Count(CommandsToRemove)
                    + Count(Questions) + Count(QuestionsToRemove)
                    + Count(Answers) + Count(AnswersToRemove)
                    + Count(Rules) + Count(RulesToRemove)
                    + Count(Variables) + Count(VariablesToRemove);
            }
        }

        /// <summary>
        /// True when there is nothing to add, update or remove.
        /// </summary>
        public bool IsEmpty
        {
            get { return ChangesCount == 0; }
        }

        private static int Count<T>(T[] items)
        {
            return items?.Length ?? 0;
        }
    }
}
