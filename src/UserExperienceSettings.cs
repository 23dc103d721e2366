/*
 * Holds persisted user-experience flags: whether each FUE is completed, keyboard input,
 * communication, and on/off switches with text lists for voice-command and voice-dialing
 * restrictions. Each setter raises a change notification without checking whether the value
 * changed.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class UserExperienceSettings : SettingsSection
{
    private bool useCommunication;
    private bool isKeyboardInputEnabled;
    private bool isInitialFueCompleted;
    private bool isQaFueCompleted;
    private bool isCommandsFueCompleted;
    private bool isPublisherFueCompleted;
    private bool isBrowserFueCompleted;
    private bool isVoiceCommandsRestrictionsEnabled;
    private string voiceCommandsRestrictions;
    private bool isVoiceDialingRestrictionsEnabled;
    private string voiceDialingRestrictions;

    /// <summary>
    /// The one-letter keys must stay as they are for saved files to load. They only need to be
    /// unique within this class, so "Y" here does not clash with "Y" in other sections.
    /// </summary>
    [JsonProperty(PropertyName = "Y")]
    public bool UseCommunication
    {
        get => useCommunication;
        set
        {
            useCommunication = value;
            RaisePropertyChanged(nameof(UseCommunication));
        }
    }
    [JsonProperty(PropertyName = "T")]
    public bool IsKeyboardInputEnabled
    {
        get => isKeyboardInputEnabled;
        set
        {
            isKeyboardInputEnabled = value;
            RaisePropertyChanged(nameof(IsKeyboardInputEnabled));
        }
    }
    [JsonProperty(PropertyName = "X")]
    public bool IsInitialFUECompleted
    {
        get => isInitialFueCompleted;
        set
        {
            isInitialFueCompleted = value;
            RaisePropertyChanged(nameof(IsInitialFUECompleted));
        }
    }
    [JsonProperty(PropertyName = "W")]
    public bool IsQAFUECompleted
    {
        get => isQaFueCompleted;
        set
        {
            isQaFueCompleted = value;
            RaisePropertyChanged(nameof(IsQAFUECompleted));
        }
    }
    [JsonProperty(PropertyName = "V")]
    public bool IsCommandsFUECompleted
    {
        get => isCommandsFueCompleted;
        set
        {
            isCommandsFueCompleted = value;
            RaisePropertyChanged(nameof(IsCommandsFUECompleted));
        }
    }
    [JsonProperty(PropertyName = "Q")]
    public bool IsPublisherFUECompleted
    {
        get => isPublisherFueCompleted;
        set
        {
            isPublisherFueCompleted = value;
            RaisePropertyChanged(nameof(IsPublisherFUECompleted));
        }
    }

    [JsonProperty(PropertyName = "B")]
    public bool IsBrowserFueCompleted
    {   
        // When AppEnvironment.IsPackaged is true, this reads true whatever was stored. Since
        // serialization reads the getter, a save then writes true under "B".
        get => isBrowserFueCompleted || AppEnvironment.IsPackaged;
        set
        {
            // The stored value is kept even while the getter overrides it, so it shows again once
            // IsPackaged is false.
            isBrowserFueCompleted = value;
            RaisePropertyChanged(nameof(IsBrowserFueCompleted));
        }
    }
    [JsonProperty(PropertyName = "U")]
    public bool IsVoiceCommandsRestrictionsEnabled
    {
        get => isVoiceCommandsRestrictionsEnabled;
        set
        {
            isVoiceCommandsRestrictionsEnabled = value;
            RaisePropertyChanged(nameof(IsVoiceCommandsRestrictionsEnabled));
        }
    }
    [JsonProperty(PropertyName = "R")]
    public string VoiceCommandsRestrictions
    {
        get => voiceCommandsRestrictions;
        set
        {
            voiceCommandsRestrictions = value;
            RaisePropertyChanged(nameof(VoiceCommandsRestrictions));
        }
    }
    [JsonProperty(PropertyName = "O")]
    public bool IsVoiceDialingRestrictionsEnabled
    {
        get => isVoiceDialingRestrictionsEnabled;
        set
        {
            isVoiceDialingRestrictionsEnabled = value;
            RaisePropertyChanged(nameof(IsVoiceDialingRestrictionsEnabled));
        }
    }
    [JsonProperty(PropertyName = "D")]
    public string VoiceDialingRestrictions
    {
        get => voiceDialingRestrictions;
        set
        {
            voiceDialingRestrictions = value;
            RaisePropertyChanged(nameof(VoiceDialingRestrictions));
        }
    }
    
    /// <summary>
    /// Only the two restriction lists and UseCommunication are assigned here. The enable switches,
    /// IsKeyboardInputEnabled and the FUE flags are not assigned by this override.
    /// </summary>
    public override void ResetToDefaults()
    {
        // Each list starts with a single program name.
        VoiceCommandsRestrictions = "Notepad.exe";
        VoiceDialingRestrictions = "Photoshop.exe";
        UseCommunication = true;
        base.ResetToDefaults();
    }
}
