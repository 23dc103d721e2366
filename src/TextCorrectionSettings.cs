/*
 * Holds text correction options. The setters keep the forced lower-case and upper-case flags
 * mutually exclusive.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class TextCorrectionSettings : SettingsSection
{
    private bool isAutomaticOrphographyEnabled;
    private bool isForceLowerCase;
    private bool isForceUpperCase;

    [JsonProperty(PropertyName = "E")]
    public bool IsAutomaticOrphographyEnabled
    {
        get => isAutomaticOrphographyEnabled;
        set
        {
            isAutomaticOrphographyEnabled = value;
            RaisePropertyChanged(nameof(IsAutomaticOrphographyEnabled));
        }
    }
    [JsonProperty(PropertyName = "L")]
    public bool IsForceLowerCase
    {
        get => isForceLowerCase;
        set
        {
            isForceLowerCase = value;
            RaisePropertyChanged(nameof(IsForceLowerCase));
            // Turning this on clears the other flag through its setter, which also notifies. That
            // nested call sees the condition false and stops. Example: upper true, then lower
            // true, leaves only lower true.
            if (IsForceUpperCase && IsForceLowerCase)
            {
                IsForceUpperCase = false;
            }
        }
    }
    [JsonProperty(PropertyName = "U")]
    public bool IsForceUpperCase
    {
        get => isForceUpperCase;
        set
        {
            isForceUpperCase = value;
            RaisePropertyChanged(nameof(IsForceUpperCase));
            if (IsForceUpperCase && IsForceLowerCase)
            {
                IsForceLowerCase = false;
            }
        }
    }

    public override void ResetToDefaults()
    {
        // Assigns the field directly, so no change notification is raised for it.
        isAutomaticOrphographyEnabled = true;
        base.ResetToDefaults();
    }
}
