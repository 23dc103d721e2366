using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A pack as listed in the market; the pack itself is downloaded by ID.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MarketPack : RatingObject
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Culture")]
        public string Culture { get; set; }

        [JsonProperty("Version")]
        public int Version { get; set; }

        [JsonProperty("Downloads")]
        public int Downloads { get; set; }
    }
}
