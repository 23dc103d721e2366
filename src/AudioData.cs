using Newtonsoft.Json;

/// <summary>The audio settings of this device: the chosen capture device.</summary>
[JsonObject(MemberSerialization.OptIn)]
internal class AudioData
{
    [JsonProperty("D")]
    public NamedEntry AudioDevice { get; set; }
}
