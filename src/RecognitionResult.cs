using NanoJson;

/// <summary>
/// One recognition result with its alternatives, stability score and final flag.
/// </summary>
[JsonObject( MemberSerialization.OptIn )]
internal class RecognitionResult
{
    [JsonProperty( "alternative", false )]
    public RecognitionAlternative[] Alternatives { get; set; }

    [JsonProperty( "stability", false )]
    public double Stability { get; set; }

    [JsonProperty( "final", false )]
    public bool IsFinal { get; set; }
}
