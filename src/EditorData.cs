using System.Collections.ObjectModel;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

/// <summary>
/// The command editor's unsaved phrases and actions, kept in the device settings so an open editor
/// survives a restart.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class EditorData
{
    [JsonProperty("O")]
    public bool IsOpened { get; set; }

    [JsonProperty("P")]
    public ObservableCollection<ItemModel> Phrases { get; set; } = new ObservableCollection<ItemModel>();

    [JsonProperty("A")]
    public ObservableCollection<CommandAction> Actions { get; set; } = new ObservableCollection<CommandAction>();
}
