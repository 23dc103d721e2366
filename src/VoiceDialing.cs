using Newtonsoft.Json;

/// <summary>
/// The language lists of the speech services, read from Languages.json (refreshed from the server's
/// resources by DataCache); empty until the file is there.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class VoiceDialing
{
    [JsonProperty("Acapela")]
    public CodeName[] Acapela { get; set; } = new CodeName[0];
}
