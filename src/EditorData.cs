using System.Collections.ObjectModel;
using Ixrelio.Common.Model;
using NanoJson;

/// <summary>
/// The command editor's unsaved phrases and actions, kept in the device settings so an open editor
/// survives a restart.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class EditorData
{
    [JsonProperty("O", false)]
    public bool IsOpened { get; set; }

    [JsonProperty("P", false)]
    public ObservableCollection<ItemModel> Phrases { get; set; } = new ObservableCollection<ItemModel>();

    [JsonProperty("A", false)]
    public ObservableCollection<CommandAction> Actions { get; set; } = new ObservableCollection<CommandAction>();
}
