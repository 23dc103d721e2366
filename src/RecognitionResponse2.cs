/*
 * Holds a recognition reply read with Json.NET; because of OptIn, only the two [JsonProperty]
 * members are filled and other JSON fields are ignored.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class RecognitionResponse2 {
    //=================================================================================================================
    private string recognitionId_;

    private string command_;



    //-----------------------------------------------------------------------------------------------------------------
    [JsonProperty]
    public string RecognitionId {
        get => recognitionId_;
        set => recognitionId_ = value;
    }

    /// <summary>
    /// The recognized text is stored in command_.
    /// </summary>
    [JsonProperty]
    public string DisplayText {
        get => command_;
        set => command_ = value;
    }
}
