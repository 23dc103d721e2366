/*
 * Holds two settings graphs that Json.NET saves and loads under one-letter keys: per-device data
 * in DeviceSettings and program-wide options in ProgramSettings. Both use opt-in serialization, so
 * only members marked with JsonProperty are written or read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Newtonsoft.Json;

using Jaldenex;

/// <summary>
/// Every member starts as a new object, so a loaded file that lacks a key leaves that default in
/// place rather than null.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class DeviceSettings : ViewModelBase
{
    [JsonProperty(PropertyName = "M")]
    public MainData Main
    {
        get => main;
        set => main = value;
    }

    [JsonProperty(PropertyName = "S")]
    public DeviceViewState State
    {
        get => state;
        set => state = value;
    }

    [JsonProperty(PropertyName = "E")]
    public EditorData EditorState
    {
        get => editorState;
        set => editorState = value;
    }

    [JsonProperty(PropertyName = "A")]
    public AudioData Audio
    {
        get => audio;
        set => audio = value;
    }

    private ObservableCollection<CommandResult> gifts = new ObservableCollection<CommandResult>();
    /// <summary>
    /// Only this property raises PropertyChanged, so replacing any of the others notifies no bound
    /// view.
    /// </summary>
    [JsonProperty(PropertyName = "G")]
    public ObservableCollection<CommandResult> Gifts
    {
        get => gifts;
        set
        {
            gifts = value;
            RaisePropertyChanged("Gifts");
        }
    }

    MainData main = new MainData();
    DeviceViewState state = new DeviceViewState();
    EditorData editorState = new EditorData();
    AudioData audio = new AudioData();
    /// <summary>
    /// This is a public field, but the attribute still makes Json.NET include it under key F.
    /// </summary>
    [JsonProperty(PropertyName = "F")]
    public List<VersionedName> Progress = new List<VersionedName>();
}

[JsonObject(MemberSerialization.OptIn)]
internal class ProgramSettings : ViewModelBase
{
    /// <summary>
    /// These properties have no setter, so with Json.NET's default object creation handling the
    /// deserializer fills the existing readonly objects in place.
    /// </summary>
    [JsonProperty(PropertyName = "R")]
    public RecognitionSettings Recognition => recognition;
    readonly RecognitionSettings recognition = new RecognitionSettings();

    [JsonProperty(PropertyName = "S")]
    public VoiceInputSettings Speech => speech;
    readonly VoiceInputSettings speech = new VoiceInputSettings();

    [JsonProperty(PropertyName = "T")]
    public TextCorrectionSettings TextTyping => textTyping;
    readonly TextCorrectionSettings textTyping = new TextCorrectionSettings();

    [JsonProperty(PropertyName = "U")]
    public UserExperienceSettings User => user;
    readonly UserExperienceSettings user = new UserExperienceSettings();

    [JsonProperty(PropertyName = "D")]
    public ScriptDocument Data => data;
    readonly ScriptDocument data = new ScriptDocument();
}
