/*
 * Holds one candidate transcript and its confidence, mapped from JSON keys.
 */
using Newtonsoft.Json;

[JsonObject( MemberSerialization.OptIn )]
internal class RecognitionAlternative
{
    [JsonProperty( "transcript" )]
    public string Transcript { get; set; }

    [JsonProperty( "confidence" )]
    public double Confidence { get; set; }
}
