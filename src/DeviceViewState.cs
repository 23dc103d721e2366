using System;
using NanoJson;

/// <summary>
/// Where the user left the windows of this device: selected tabs, pack, command, scroll and the
/// culture filter of the packs list.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class DeviceViewState
{
    [JsonProperty("T", false)]
    public int SelectedTab { get; set; }

    [JsonProperty("C", false)]
    public string Culture { get; set; }

    [JsonProperty("P", false)]
    public Guid? SelectedPackID { get; set; }

    [JsonProperty("M", false)]
    public Guid? SelectedCommandID { get; set; }

    [JsonProperty("S", false)]
    public double CommandsScroll { get; set; }

    [JsonProperty("X", false)]
    public int CommandsSelectedTab { get; set; }
}
