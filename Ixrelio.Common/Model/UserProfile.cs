using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A user's public profile as the server answers it: name, reputation, donations and the
    /// totals of the session statistics the user's devices sent.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UserProfile
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Reputation")]
        public int Reputation { get; set; }

        [JsonProperty("Donated")]
        public double Donated { get; set; }

        [JsonProperty("TextDictated")]
        public int TextDictated { get; set; }

        [JsonProperty("VoiceCommandsDone")]
        public int VoiceCommandsDone { get; set; }

        [JsonProperty("WebsiteCommandsDone")]
        public int WebsiteCommandsDone { get; set; }

        [JsonProperty("CommunicationsDone")]
        public int CommunicationsDone { get; set; }
    }
}
