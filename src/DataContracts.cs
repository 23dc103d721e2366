using NanoJson;

/// <summary>
/// Only members marked with JsonProperty are serialized; the names given are the JSON keys.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class BrowserAction
{
    [JsonProperty("Method", false)]
    public string Method { get; set; }

    [JsonProperty("Action", false)]
    public string Action { get; set; }

    [JsonProperty("Url", false)]
    public string Url { get; set; }

    [JsonProperty("Selector", false)]
    public string Selector { get; set; }

    /// <summary>
    /// The index is carried as a string, not a number, in the JSON.
    /// </summary>
    [JsonProperty("Index", false)]
    public string Index { get; set; }

    [JsonProperty("Script", false)]
    public string Script { get; set; }

    [JsonProperty("NavigateAction", false)]
    public string NavigateAction { get; set; }

    /// <summary>
    /// ToString returns the JSON form, so logging or string concatenation emits the full action.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}

[JsonObject(MemberSerialization.OptIn)]
internal class ActionResponse
{
    [JsonProperty("Response", false)]
    public string Response { get; set; }

    [JsonProperty("Action", false)]
    public string Action { get; set; }

    [JsonProperty("Selector", false)]
    public string Selector { get; set; }

    /// <summary>
    /// The key here is upper-case "URL", unlike "Url" in BrowserAction.
    /// </summary>
    [JsonProperty("URL", false)]
    public string URL { get; set; }
}
