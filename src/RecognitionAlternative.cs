using NanoJson;

/// <summary>
/// One candidate transcript with the service's confidence in it.
/// </summary>
[JsonObject( MemberSerialization.OptIn )]
internal class RecognitionAlternative
{
    [JsonProperty( "transcript", false )]
    public string Transcript { get; set; }

    [JsonProperty( "confidence", false )]
    public double Confidence { get; set; }
}
