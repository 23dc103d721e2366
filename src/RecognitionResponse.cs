/*
 * Top-level recognition reply holding the "result" array and the "result_index" value, mapped from
 * JSON.
 */
using Newtonsoft.Json;

#region External Classes

[JsonObject( MemberSerialization.OptIn )]
internal class RecognitionResponse
{
    [JsonProperty( "result" )]
    public RecognitionResult[] Results { get; set; }

    [JsonProperty( "result_index" )]
    public int ResultIndex { get; set; }
}
#endregion
