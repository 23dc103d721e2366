/*
 * Holds the persisted choice of speech recognition and text-to-speech services, together with each
 * service's languages, voices and credentials. Only properties marked JsonProperty are serialized,
 * under one-letter names, so renaming a key would stop saved values from loading. Every setter
 * raises a change notification. Most language and voice setters ignore null, keeping the old value
 * while still notifying. ResetToDefaults and FillMissingDefaults take their language values from
 * the "_Settings_Default_Language" resource before handing over to the base class.
 */
using Ixrelio.Common.Enums;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class RecognitionSettings : SettingsSection
{
    /// <summary>
    /// Has no initializer, so it reads as the enum's zero value until ResetToDefaults or loaded
    /// JSON sets it.
    /// </summary>
    private VoiceService recognitionService;
    /// <summary>
    /// The text-to-speech service starts as Windows, and
    /// ResetToDefaults does not change it.
    /// </summary>
    private VoiceService textToSpeechService = VoiceService.Windows;
    private string googleRecognitionLanguage;
    private string yandexSpeechKitKey;
    private string windowsRecognitionLanguage;
    private string bingSpeechKey;
    private string bingRecognitionLanguage;
    private string acapelaLogin;
    private string acapelaApp;
    private string acapelaPass;
    private string acapelaVoice;
    private string windowsVoice;
    private string yandexLanguage;
    private string yandexVoice;
    private string yandexMood;
    private string voiceRssLanguage;
    private string microsoftLanguage;
    private string iSpeechVoice;

    /// <summary>
    /// The one-letter keys in this class are the on-disk names and must stay unique within it.
    /// </summary>
    [JsonProperty(PropertyName = "A")]
    public VoiceService RecognitionService
    {
        get => recognitionService;
        set
        {
            recognitionService = value;
            RaisePropertyChanged(nameof(RecognitionService));
        }
    }
    [JsonProperty(PropertyName = "B")]
    public VoiceService TextToSpeechService
    {
        get => textToSpeechService;
        set
        {
            textToSpeechService = value;
            RaisePropertyChanged(nameof(TextToSpeechService));
        }
    }
    [JsonProperty(PropertyName = "C")]
    public string GoogleRecognitionLanguage
    {
        get => googleRecognitionLanguage;
        set
        {
            // A null value, from code or from a JSON null, leaves the stored language as it was,
            // but the notification is still raised.
            if (value != null)
            {
                googleRecognitionLanguage = value;
            }

            RaisePropertyChanged(nameof(GoogleRecognitionLanguage));
        }
    }
    [JsonProperty(PropertyName = "D")]
    public string YandexSpeechKitKey
    {
        get => yandexSpeechKitKey;
        set
        {
            // Key setters accept null, unlike the language setters, so a JSON null clears the
            // stored key.
            yandexSpeechKitKey = value;
            RaisePropertyChanged(nameof(YandexSpeechKitKey));
        }
    }
    [JsonProperty(PropertyName = "P")]
    public string WindowsRecognitionLanguage
    {
        get => windowsRecognitionLanguage;
        set
        {
            if (value != null)
            {
                windowsRecognitionLanguage = value;
            }

            RaisePropertyChanged(nameof(WindowsRecognitionLanguage));
        }
    }
    [JsonProperty(PropertyName = "Q")]
    public string BingSpeechKey
    {
        get => bingSpeechKey;
        set
        {
            bingSpeechKey = value;
            RaisePropertyChanged(nameof(BingSpeechKey));
        }
    }
    [JsonProperty(PropertyName = "R")]
    public string BingRecognitionLanguage
    {
        get => bingRecognitionLanguage;
        set
        {
            if (value != null)
            {
                bingRecognitionLanguage = value;
            }

            RaisePropertyChanged(nameof(BingRecognitionLanguage));
        }
    }
    [JsonProperty(PropertyName = "K")]
    public string AcapelaLogin
    {
        get => acapelaLogin;
        set
        {
            // The three Acapela credential setters accept null. AcapelaVoice below ignores it.
            acapelaLogin = value;
            RaisePropertyChanged(nameof(AcapelaLogin));
        }
    }
    [JsonProperty(PropertyName = "L")]
    public string AcapelaApp
    {
        get => acapelaApp;
        set
        {
            acapelaApp = value;
            RaisePropertyChanged(nameof(AcapelaApp));
        }
    }
    [JsonProperty(PropertyName = "M")]
    public string AcapelaPass
    {
        get => acapelaPass;
        set
        {
            acapelaPass = value;
            RaisePropertyChanged(nameof(AcapelaPass));
        }
    }
    [JsonProperty(PropertyName = "N")]
    public string AcapelaVoice
    {
        get => acapelaVoice;
        set
        {
            // WindowsVoice and the Yandex, VoiceRss, Microsoft and iSpeech setters follow the same
            // null-ignoring rule.
            if (value != null)
            {
                acapelaVoice = value;
            }

            RaisePropertyChanged(nameof(AcapelaVoice));
        }
    }
    [JsonProperty(PropertyName = "O")]
    public string WindowsVoice
    {
        get => windowsVoice;
        set
        {
            if (value != null)
            {
                windowsVoice = value;
            }

            RaisePropertyChanged(nameof(WindowsVoice));
        }
    }
    [JsonProperty(PropertyName = "X")]
    public string YandexLanguage
    {
        get => yandexLanguage;
        set
        {
            if (value != null)
            {
                yandexLanguage = value;
            }

            RaisePropertyChanged(nameof(YandexLanguage));
        }
    }
    [JsonProperty(PropertyName = "H")]
    public string YandexVoice
    {
        get => yandexVoice;
        set
        {
            if (value != null)
            {
                yandexVoice = value;
            }

            RaisePropertyChanged(nameof(YandexVoice));
        }
    }
    [JsonProperty(PropertyName = "I")]
    public string YandexMood
    {
        get => yandexMood;
        set
        {
            if (value != null)
            {
                yandexMood = value;
            }

            RaisePropertyChanged(nameof(YandexMood));
        }
    }
    [JsonProperty(PropertyName = "Y")]
    public string VoiceRssLanguage
    {
        get => voiceRssLanguage;
        set
        {
            if (value != null)
            {
                voiceRssLanguage = value;
            }

            RaisePropertyChanged(nameof(VoiceRssLanguage));
        }
    }
    [JsonProperty(PropertyName = "Z")]
    public string MicrosoftLanguage
    {
        get => microsoftLanguage;
        set
        {
            if (value != null)
            {
                microsoftLanguage = value;
            }

            RaisePropertyChanged(nameof(MicrosoftLanguage));
        }
    }
    [JsonProperty(PropertyName = "W")]
    public string ISpeechVoice
    {
        get => iSpeechVoice;
        set
        {
            if (value != null)
            {
                iSpeechVoice = value;
            }

            RaisePropertyChanged(nameof(ISpeechVoice));
        }
    }

    /// <summary>
    /// This override assigns only the properties below. It does not assign
    /// WindowsRecognitionLanguage, BingRecognitionLanguage, TextToSpeechService, the keys, the
    /// Acapela fields or WindowsVoice.
    /// </summary>
    public override void ResetToDefaults()
    {
        RecognitionService = VoiceService.Google;
        GoogleRecognitionLanguage = ResourceExtensions.GetResource("_Settings_Default_Language");
        // Example: a resource of "en-US" gives VoiceRssLanguage "en-us" and, two lines down,
        // MicrosoftLanguage "en".
        VoiceRssLanguage = ResourceExtensions.GetResource("_Settings_Default_Language")?.ToLower();
        // Blank first; the two-letter value from the default resource then replaces it.
        MicrosoftLanguage = "";
        // If the resource is null, ?. passes null to a setter that ignores it, so the blank stays;
        // the other language lines here keep their old values in that case. Substring needs at
        // least two characters.
        MicrosoftLanguage = ResourceExtensions.GetResource("_Settings_Default_Language")?.Substring(0, 2);
        YandexLanguage = ResourceExtensions.GetResource("_Settings_Default_Language");
        // The empty string is stored because only null is ignored.
        ISpeechVoice = "";
        // Takes the third entry of the engine's voice list and the first mood, so both lists must
        // be at least that long.
        YandexVoice = YandexSpeechEngine.Voices[2];
        YandexMood = YandexSpeechEngine.Moods[0];
        base.ResetToDefaults();
    }

    /// <summary>
    /// Whitespace-only counts as missing. Unlike ResetToDefaults, this also fills
    /// WindowsRecognitionLanguage. It leaves MicrosoftLanguage and BingRecognitionLanguage as they
    /// are.
    /// </summary>
    public override void FillMissingDefaults()
    {
        if (string.IsNullOrWhiteSpace(GoogleRecognitionLanguage))
        {
            GoogleRecognitionLanguage = ResourceExtensions.GetResource("_Settings_Default_Language");
        }

        if (string.IsNullOrWhiteSpace(WindowsRecognitionLanguage))
        {
            WindowsRecognitionLanguage = ResourceExtensions.GetResource("_Settings_Default_Language");
        }

        if (string.IsNullOrWhiteSpace(YandexLanguage))
        {
            YandexLanguage = ResourceExtensions.GetResource("_Settings_Default_Language");
        }

        if (string.IsNullOrWhiteSpace(VoiceRssLanguage))
        {
            // Lower-cased to match the value ResetToDefaults assigns.
            VoiceRssLanguage = ResourceExtensions.GetResource("_Settings_Default_Language")?.ToLower();
        }

        base.FillMissingDefaults();
    }
}
