/*
 * Holds persisted voice-input options: text typing mode and keywords, voice command and dialing
 * switches, the record button binding and recording behaviour. Setters raise change notifications,
 * and two of them skip it when the value is unchanged. TextTypingMode also reaches outside the
 * class and turns on the status window in the shared Main settings. ResetToDefaults sets fixed
 * values and resource strings. FillMissingDefaults restores only empty strings and an unset record
 * button.
 */
using System.Windows.Input;
using Jaldenex;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class VoiceInputSettings : SettingsSection
{
    /// <summary>
    /// Stored as an int and compared against the Ixrelio.Common.Enums.TextTypingMode values.
    /// </summary>
    private int textTypingMode;
    private string typingPrograms;
    private bool isAdvancedHotkeysEnabled;
    private bool isVoiceDialingEnabled;
    private bool isVoiceCommandsEnabled;
    private bool isCtrlRecordStarter;
    private bool isMuteOnCtrlClick;
    private MouseKeyBinding recordButton;
    private int voiceCommandMode;
    private string commandStarter;
    private string typingKeywords;
    private bool isPauseRecordingOnLoudSound;
    private bool isMuteVoice;

    [JsonProperty(PropertyName = "T")]
    public int TextTypingMode
    {
        get => textTypingMode;
        set
        {
            textTypingMode = value;
            // Entering WordEntry forces UseStatusWindow on, including during JSON loading and
            // reset. Leaving it does not turn the window off. AppBootstrap.SettingsRoot must be
            // set before this setter runs.
            if (textTypingMode == (int)Ixrelio.Common.Enums.TextTypingMode.WordEntry)
                AppBootstrap.SettingsRoot.Main.UseStatusWindow = true;
            RaisePropertyChanged(nameof(TextTypingMode));
        }
    }

    [JsonProperty(PropertyName = "P")]
    public string TypingPrograms
    {
        get => typingPrograms;
        set
        {
            typingPrograms = value;
            RaisePropertyChanged(nameof(TypingPrograms));
        }
    }

    [JsonProperty(PropertyName = "H")]
    public bool IsAdvancedHotkeysEnabled
    {
        get => isAdvancedHotkeysEnabled;
        set
        {
            isAdvancedHotkeysEnabled = value;
            RaisePropertyChanged(nameof(IsAdvancedHotkeysEnabled));
        }
    }

    [JsonProperty(PropertyName = "B")]
    public bool IsVoiceDialingEnabled
    {
        get => isVoiceDialingEnabled;
        set
        {
            isVoiceDialingEnabled = value;
            RaisePropertyChanged(nameof(IsVoiceDialingEnabled));
        }
    }

    [JsonProperty(PropertyName = "C")]
    public bool IsVoiceCommandsEnabled
    {
        get => isVoiceCommandsEnabled;
        set
        {
            isVoiceCommandsEnabled = value;
            RaisePropertyChanged(nameof(IsVoiceCommandsEnabled));
        }
    }

    [JsonProperty(PropertyName = "E")]
    public bool IsCtrlRecordStarter
    {
        get => isCtrlRecordStarter;
        set
        {
            isCtrlRecordStarter = value;
            RaisePropertyChanged(nameof(IsCtrlRecordStarter));
        }
    }
    [JsonProperty(PropertyName = "F")]
    public bool IsMuteOnCtrlClick
    {
        get => isMuteOnCtrlClick;
        set
        {
            isMuteOnCtrlClick = value;
            RaisePropertyChanged(nameof(IsMuteOnCtrlClick));
        }
    }
    [JsonProperty(PropertyName = "S")]
    public MouseKeyBinding RecordButton
    {
        get => recordButton;
        set
        {
            recordButton = value;
            RaisePropertyChanged(nameof(RecordButton));
        }
    }

    [JsonProperty(PropertyName = "Z")]
    public int VoiceCommandMode
    {
        get => voiceCommandMode;
        set
        {
            voiceCommandMode = value;
            RaisePropertyChanged(nameof(VoiceCommandMode));
        }
    }
    [JsonProperty(PropertyName = "K")]
    public string CommandStarter
    {
        get => commandStarter;
        set
        {
            commandStarter = value;
            RaisePropertyChanged(nameof(CommandStarter));
        }
    }
    [JsonProperty(PropertyName = "O")]
    public string TypingKeywords
    {
        get => typingKeywords;
        set
        {
            typingKeywords = value;
            RaisePropertyChanged(nameof(TypingKeywords));
        }
    }
    [JsonProperty(PropertyName = "R")]
    public bool IsPauseRecordingOnLoudSound
    {
        get => isPauseRecordingOnLoudSound;
        set
        {
            // Returning early on an equal value avoids a notification when nothing changed. The
            // other setters here notify on every assignment.
            if (value == isPauseRecordingOnLoudSound)
            {
                return;
            }

            isPauseRecordingOnLoudSound = value;
            RaisePropertyChanged(nameof(IsPauseRecordingOnLoudSound));
        }
    }

    [JsonProperty(PropertyName = "M")]
    public bool IsMuteVoice
    {
        get => isMuteVoice;
        set
        {
            if (value == isMuteVoice)
            {
                return;
            }

            isMuteVoice = value;
            RaisePropertyChanged(nameof(IsMuteVoice));
        }
    }
    /// <summary>
    /// TypingPrograms, IsAdvancedHotkeysEnabled, VoiceCommandMode and IsMuteVoice are not assigned
    /// by this override.
    /// </summary>
    public override void ResetToDefaults()
    {
        IsVoiceDialingEnabled = true;
        IsVoiceCommandsEnabled = true;
        IsCtrlRecordStarter = false;
        IsMuteOnCtrlClick = false;
        RecordButton = new MouseKeyBinding();
        CommandStarter = ResourceExtensions.GetResource("_Settings_Default_CommandStarter");
        // Goes through the setter, so the WordEntry rule above applies if 0 is that mode.
        TextTypingMode = 0;
        TypingKeywords = ResourceExtensions.GetResource("_Settings_Default_TextInputStarter");
        // The setter only notifies if the value was false before.
        IsPauseRecordingOnLoudSound = true;
        base.ResetToDefaults();
    }

    public override void FillMissingDefaults()
    {
        if (CommandStarter.IsVoid())
        {
            CommandStarter = ResourceExtensions.GetResource("_Settings_Default_CommandStarter");
        }

        if (TypingKeywords.IsVoid())
        {
            TypingKeywords = ResourceExtensions.GetResource("_Settings_Default_TextInputStarter");
        }

        if (TypingPrograms.IsVoid())
        {
            // Unlike the other two strings, this default is a literal rather than a resource.
            TypingPrograms = "notepad/wordpad";
        }

        // && binds tighter than ||, so the binding is replaced when it is null, or when it has no
        // mouse button and its key is null or Key.None. Example: a binding with only Key.F2 set is
        // kept.
        if (RecordButton == null || RecordButton.MouseButton == null && (RecordButton.Key == null || RecordButton.Key == Key.None))
        {
            RecordButton = new MouseKeyBinding();
        }

        base.FillMissingDefaults();
    }
}
