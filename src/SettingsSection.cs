using Jaldenex;

/// <summary>
/// Base of the sections of the global settings file. SettingsManager resets every section to its
/// defaults before a load and fills the values still missing after it.
/// </summary>
internal abstract class SettingsSection : ViewModelBase
{
    /// <summary>Clears what the section holds.</summary>
    public virtual void Reset()
    {
    }

    public virtual void ResetToDefaults()
    {
        Reset();
    }

    /// <summary>Runs after loading; derived sections fill blank values, then enabled states are brought up to date.</summary>
    public virtual void FillMissingDefaults()
    {
        RefreshEnabledStates();
    }

    public virtual void RefreshEnabledStates()
    {
    }
}
