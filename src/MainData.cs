using System;
using Microsoft.Win32;
using Newtonsoft.Json;
using Jaldenex;

/// <summary>
/// The main device settings: the installed version, theme, status window and the web-source key,
/// saved in DeviceSettings.json under one-letter keys.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class MainData : ViewModelBase
{
    private const string AutostartKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    private bool isDarkMode;
    private bool useStatusWindow;
    private int statusWindowLocation;

    /// <summary>The version that last ran on this device.</summary>
    [JsonProperty("V")]
    public string Version { get; set; }

    [JsonProperty("D")]
    public bool IsDarkMode
    {
        get => isDarkMode;
        set { isDarkMode = value; RaisePropertyChanged(nameof(IsDarkMode)); }
    }

    [JsonProperty("W")]
    public bool UseStatusWindow
    {
        get => useStatusWindow;
        set { useStatusWindow = value; RaisePropertyChanged(nameof(UseStatusWindow)); }
    }

    /// <summary>A StatusWindowLocation value.</summary>
    [JsonProperty("L")]
    public int StatusWindowLocation
    {
        get => statusWindowLocation;
        set { statusWindowLocation = value; RaisePropertyChanged(nameof(StatusWindowLocation)); }
    }

    /// <summary>The key of this device's remote phrase input.</summary>
    [JsonProperty("K")]
    public string ConnectKey { get; set; }

    [JsonProperty("E")]
    public string LastProfileEmail { get; set; }

    [JsonProperty("P")]
    public string LastProfilePassword { get; set; }

    public void ResetToDefaults()
    {
        IsDarkMode = false;
        UseStatusWindow = false;
        StatusWindowLocation = 0;
    }

    /// <summary>Starts the program with Windows, or stops doing so, for the current user.</summary>
    public static void SetAutostart(bool enabled)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(AutostartKey))
        {
            if (enabled)
                key.SetValue("Ixrelio", "\"" + Environment.ProcessPath + "\"");
            else
                key.DeleteValue("Ixrelio", false);
        }
    }
}
