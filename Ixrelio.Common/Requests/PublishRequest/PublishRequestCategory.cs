using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests.PublishRequest
{
    /// <summary>
    /// A category to add, update or remove, with the commands of it that change. Old* hold the
    /// server's values of the fields that change and are null otherwise; IsRemoved only marks
    /// items in a viewed publication and is not sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishRequestCategory
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("OldName")]
        public string OldName { get; set; }

        [JsonProperty("Order")]
        public int? Order { get; set; }

        [JsonProperty("OldOrder")]
        public int? OldOrder { get; set; }

        [JsonProperty("Commands")]
        public PublishRequestCommand[] Commands { get; set; }

        public bool IsRemoved { get; set; }

        public PublishRequestCategory()
        {
            Commands = new PublishRequestCommand[0];
        }
    }
}
