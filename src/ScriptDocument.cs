/*
 * Holds the script's packs and scheduled events as a settings section. Json.NET uses opt-in
 * members, so only the three properties marked with the short keys B, E and M are written and
 * read.
 */
using System.Collections.ObjectModel;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
class ScriptDocument : SettingsSection
{
    private int _migrationVersion;
    [JsonProperty("B")]
    public ObservableCollection<Pack> Packs { get { return _packs; } set
    {
        // Setters replace the whole collection and raise a change notification; MigrationVersion
        // raises none.
        _packs = value; RaisePropertyChanged("Packs");
    } }
    [JsonProperty("E")]
    public ObservableCollection<ScheduleParser> Events { get { return _events; } set
    {
        _events = value; RaisePropertyChanged("Events");
    } }
    [JsonProperty("M")]
    public int MigrationVersion { get { return _migrationVersion; } set { _migrationVersion = value; } }
    public override void Reset()
    {
        // Clears the collections in place, so views bound to them see the items removed before the
        // base reset runs.
        Packs.Clear(); Events.Clear();
        base.Reset();
    }

    public override void RefreshEnabledStates()
    {
        foreach (Pack pack in Packs)
        {
            pack.UpdateIsEnabled();
        }
        base.RefreshEnabledStates();
    }
    private ObservableCollection<Pack> _packs = new ObservableCollection<Pack>();
    private ObservableCollection<ScheduleParser> _events = new ObservableCollection<ScheduleParser>();
}
