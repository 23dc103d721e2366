using System;
using Ixrelio.Common.Enums;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A pack change sent for review. Value is the PublishRequestPack as JSON; Reason is the
    /// reviewer's note.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Publication : RatingObject
    {
        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("Status")]
        public PublicationStatus Status { get; set; }

        [JsonProperty("Reason")]
        public string Reason { get; set; }

        [JsonProperty("CreationDate")]
        public DateTime CreationDate { get; set; }
    }
}
