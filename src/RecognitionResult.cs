/*
 * One recognition result: its candidate alternatives, a stability value, and whether the result is
 * final.
 */
using Newtonsoft.Json;

[JsonObject( MemberSerialization.OptIn )]
internal class RecognitionResult
{
    [JsonProperty( "alternative" )]
    public RecognitionAlternative[] Alternatives { get; set; }

    [JsonProperty( "stability" )]
    public double Stability { get; set; }

    [JsonProperty( "final" )]
    public bool IsFinal { get; set; }
}
