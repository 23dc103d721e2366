using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// Something users can like or dislike. Voted is the current user's vote: 1 like, -1 dislike,
    /// 0 none.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RatingObject
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("CreatedBy")]
        public User CreatedBy { get; set; }

        [JsonProperty("Rank")]
        public int Rank { get; set; }

        [JsonProperty("Likes")]
        public int Likes { get; set; }

        [JsonProperty("Dislikes")]
        public int Dislikes { get; set; }

        [JsonProperty("Voted")]
        public int Voted { get; set; }
    }
}
