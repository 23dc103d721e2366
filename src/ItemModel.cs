using Jaldenex;
using NanoJson;

/// <summary>One phrase row of the command editor: its text, place, check state and focus.</summary>
[JsonObject(MemberSerialization.OptIn)]
internal class ItemModel
{
    [JsonProperty("V", false)]
    public string Value { get; set; }

    [JsonProperty("O", false)]
    public int Order { get; set; }

    [JsonProperty("S", false)]
    public ItemState State { get; set; }

    /// <summary>Why the phrase was marked, shown beside it.</summary>
    public string Reason { get; set; }

    public FocusType IsFocused { get; set; }
}
