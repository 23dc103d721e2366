/*
 * Backs the settings page. Its constructor takes services from AppBootstrap, builds the commands
 * and subscribes to audio device changes, and CleanUp removes that subscription. The lists of
 * installed recognizers, voices and localized enum names are rebuilt on every read. The commands
 * copy the connection URL, regenerate the key, reset first-run flags, restore a backup or toggle
 * the keyboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Windows.Input;
using Ixrelio.Common.Enums;
using Jaldenex;

internal class SettingsViewModel : ViewModelBase
{
    private readonly Logger _logHelper;
    private readonly ConfigLoader _webHelper;
    private readonly INotifier _notificationHelper;
    private readonly AudioHost _soundHelper;
    private readonly SettingsManager _settingsHolder;
    private readonly LocalizationManager _localizationHelper;
    private readonly ICommand _copyWebSourceURLCommand;
    private readonly ICommand _refreshConnectKeyCommand;
    private readonly ICommand _restoreFuesCommand;
    private readonly ICommand _restoreCommand;
    private readonly ICommand _openKeyboardCommand;

    public SettingsManager Settings => _settingsHolder;
    public LocalizationManager Localization => _localizationHelper;

    public CodeName[] WindowsRecognitionLanguages
    {
        get
        {
            try
            {
                // A failure is logged and yields null, so bindings must handle a null list.
                return SpeechRecognitionEngine.InstalledRecognizers().Select(x => new CodeName(x.Culture.Name, x.Description)).ToArray();
            }
            catch (Exception ex)
            {
                _logHelper.Log(ex, LogLevel.Normal);
                return null;
            }
        }
    }

    public CodeName[] WindowsVoices
    {
        get
        {
            try
            {
                // ToArray runs inside the using, so the voices are read before the synthesizer is
                // disposed.
                using (var synthesizer = new SpeechSynthesizer())
                    return synthesizer.GetInstalledVoices().Select(x => new CodeName(x.VoiceInfo.Culture.Name, x.VoiceInfo.Name)).ToArray();
            }
            catch (Exception ex)
            {
                _logHelper.Log(ex, LogLevel.Normal);
                return null;
            }
        }
    }

    public bool IsDarkMode
    {
        get
        {
            return Settings.Main.IsDarkMode;
        }
        set
        {
            // The guard avoids reloading the main window when the value is unchanged.
            if (Settings.Main.IsDarkMode == value)
                return;

            Settings.Main.IsDarkMode = value;

            AppEnvironment.MainWindow.ReloadContent();
        }
    }

    /// <summary>
    /// Each enum name becomes a resource key; for example, a member X gives "_TextTypingMode_X".
    /// The list follows the order that Enum.GetNames returns.
    /// </summary>
    public IEnumerable<string> TextTypingModes => Enum.GetNames(typeof(TextTypingMode)).Select(x => ResourceExtensions.GetResource($"_TextTypingMode_{x}"));

    public IEnumerable<string> VoiceCommandModes => Enum.GetNames(typeof(VoiceCommandMode)).Select(x => ResourceExtensions.GetResource($"_VoiceCommandMode_{x}"));

    public IEnumerable<string> StatusWindowLocations => Enum.GetNames(typeof(StatusWindowLocation)).Select(x => ResourceExtensions.GetResource($"_StatusWindowLocation_{x}"));

    /// <summary>
    /// A new array is built on every read.
    /// </summary>
    public int[] StatusWindowFontSizes => new int[] { 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, 144, 288 };

    public ICommand CopyWebSourceURLCommand => _copyWebSourceURLCommand;

    private void CopyWebSourceURL()
    {
        ClipboardAccess.SetText(_webHelper.ConnectionURL);
        _notificationHelper.Notify(ResourceExtensions.GetResource("_URLCopied"), NotificationType.SavedInfo, 3, null, false);
    }

    public ICommand RefreshConnectKeyCommand => _refreshConnectKeyCommand;

    private void RefreshConnectKey()
    {
        _webHelper.GenerateConnectionKey();
    }

    public ICommand RestoreFuesCommand => _restoreFuesCommand;

    /// <summary>
    /// Clears all four first-run completion flags so they count as not completed.
    /// </summary>
    private void RestoreFues()
    {
        Settings.User.IsBrowserFueCompleted = false;
        Settings.User.IsCommandsFUECompleted = false;
        Settings.User.IsQAFUECompleted = false;
        Settings.User.IsPublisherFUECompleted = false;
    }

    public ICommand RestoreCommand => _restoreCommand;

    private void Restore()
    {
        try
        {
            // Global settings are reloaded and success reported only when ImportBackup returns
            // true. A false result shows nothing.
            if (Settings.ImportBackup())
            {
                Settings.LoadGlobalSettings();
                _notificationHelper.Notify(ResourceExtensions.GetResource("_Settings_Label_RestoreSuccess"), NotificationType.IllegalAction, 3, null, false);
            }
        }
        catch (Exception ex)
        {
            // Any exception from the import or reload is logged and reported as a failure.
            _logHelper.Log(ex, LogLevel.Normal);
            _notificationHelper.Notify(ResourceExtensions.GetResource("_Settings_Label_RestoreFail"), NotificationType.IllegalAction, 3, null, false);
        }
    }

    public ICommand OpenKeyboardCommand => _openKeyboardCommand;

    private void OpenKeyboard()
    {
        IsKeyboardVisible = !IsKeyboardVisible;
    }

    private bool _isKeyboardVisible = false;
    public bool IsKeyboardVisible
    {
        get
        {
            return _isKeyboardVisible;
        }
        set
        {
            // Unlike the flags in the row view models, this setter notifies even when the value is
            // unchanged.
            _isKeyboardVisible = value;
            RaisePropertyChanged("IsKeyboardVisible");
        }
    }

    public MouseKeyBinding RecordButton
    {
        get
        {
            return Settings.Speech.RecordButton;
        }
        set
        {
            Settings.Speech.RecordButton = value;
            // Choosing a binding also hides the keyboard that OpenKeyboard toggled.
            IsKeyboardVisible = false;
            RaisePropertyChanged("RecordButton");
        }
    }

    public SettingsViewModel()
    {
        _soundHelper = AppBootstrap.AudioInput;
        _webHelper = AppBootstrap.ConfigLoader;
        _logHelper = AppBootstrap.Logger;
        _notificationHelper = AppBootstrap.Messenger;
        _settingsHolder = AppBootstrap.SettingsRoot;
        _localizationHelper = AppBootstrap.Localization;

        _openKeyboardCommand = new RelayCommand(OpenKeyboard);
        _restoreCommand = new RelayCommand(Restore);
        _restoreFuesCommand = new RelayCommand(RestoreFues);
        _refreshConnectKeyCommand = new RelayCommand(RefreshConnectKey);
        _copyWebSourceURLCommand = new RelayCommand(CopyWebSourceURL);
        // The subscription lasts until CleanUp is called.
        _soundHelper.AudioDeviceChanged += _soundHelper_AudioDeviceChanged;
    }

    public override void CleanUp()
    {
        _soundHelper.AudioDeviceChanged -= _soundHelper_AudioDeviceChanged;
    }

    private void _soundHelper_AudioDeviceChanged(object sender, EventArgs e)
    {
        // Lets bound lists re-read AudioDevices from the audio host.
        RaisePropertyChangedExplicit("AudioDevices");
    }

    public List<NamedEntry> AudioDevices => _soundHelper.AudioDevices;
}
