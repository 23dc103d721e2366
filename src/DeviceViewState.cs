using System;
using Newtonsoft.Json;

/// <summary>
/// Where the user left the windows of this device: selected tabs, pack, command, scroll and the
/// culture filter of the packs list.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class DeviceViewState
{
    [JsonProperty("T")]
    public int SelectedTab { get; set; }

    [JsonProperty("C")]
    public string Culture { get; set; }

    [JsonProperty("P")]
    public Guid? SelectedPackID { get; set; }

    [JsonProperty("M")]
    public Guid? SelectedCommandID { get; set; }

    [JsonProperty("S")]
    public double CommandsScroll { get; set; }

    [JsonProperty("X")]
    public int CommandsSelectedTab { get; set; }
}
