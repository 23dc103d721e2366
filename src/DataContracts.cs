/*
 * Two JSON contracts serialized with Newtonsoft.Json in opt-in mode, so only members marked with
 * JsonProperty are read or written. BrowserAction carries one browser step and ActionResponse
 * carries its reply. The two use different key casing for the address: "Url" and "URL".
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class BrowserAction
{
    [JsonProperty("Method")]
    public string Method { get; set; }

    [JsonProperty("Action")]
    public string Action { get; set; }

    [JsonProperty("Url")]
    public string Url { get; set; }

    [JsonProperty("Selector")]
    public string Selector { get; set; }

    [JsonProperty("Index")]
    public string Index { get; set; }

    [JsonProperty("Script")]
    public string Script { get; set; }

    [JsonProperty("NavigateAction")]
    public string NavigateAction { get; set; }

    /// <summary>
    /// Returns the action's JSON text, so logging or sending an action gives its serialized form.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}

[JsonObject(MemberSerialization.OptIn)]
internal class ActionResponse
{
    [JsonProperty("Response")]
    public string Response { get; set; }

    [JsonProperty("Action")]
    public string Action { get; set; }

    [JsonProperty("Selector")]
    public string Selector { get; set; }

    [JsonProperty("URL")]
    public string URL { get; set; }
}
