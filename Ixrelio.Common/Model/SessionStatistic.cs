using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// What the user did in one session; sent to the server when the session ends.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SessionStatistic
    {
        [JsonProperty("VoiceCommandsDone")]
        public int VoiceCommandsDone { get; set; }

        [JsonProperty("WebsiteCommandsDone")]
        public int WebsiteCommandsDone { get; set; }

        [JsonProperty("CommunicationsDone")]
        public int CommunicationsDone { get; set; }

        [JsonProperty("TextDictated")]
        public int TextDictated { get; set; }

        [JsonProperty("CurrentVoiceRecordingMode")]
        public int CurrentVoiceRecordingMode { get; set; }

        [JsonProperty("Culture")]
        public string Culture { get; set; }

        /// <summary>
        /// True while nothing was counted; the recording mode and culture do not count.
        /// </summary>
        public bool IsEmpty
        {
            get { return VoiceCommandsDone == 0 && WebsiteCommandsDone == 0 && CommunicationsDone == 0 && TextDictated == 0; }
        }
    }
}
