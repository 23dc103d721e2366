using Jaldenex;
using Newtonsoft.Json;

/// <summary>One phrase row of the command editor: its text, place, check state and focus.</summary>
[JsonObject(MemberSerialization.OptIn)]
internal class ItemModel
{
    [JsonProperty("V")]
    public string Value { get; set; }

    [JsonProperty("O")]
    public int Order { get; set; }

    [JsonProperty("S")]
    public ItemState State { get; set; }

    /// <summary>Why the phrase was marked, shown beside it.</summary>
    public string Reason { get; set; }

    public FocusType IsFocused { get; set; }
}
