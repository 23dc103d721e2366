/*
 * Drives the main window's taskbar button and logo brush from command dispatcher progress and
 * exposes a pause command. The constructor subscribes to the dispatcher's StateChanged event, and
 * each event is marshalled to the UI thread before UpdateTaskbar runs, because it changes window
 * and application resources. The pause command stops speech, or else switches voice input off or
 * on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Jaldenex;

#region Type TaskbarProgressViewModel  ----------------------------------------
class TaskbarProgressViewModel : ViewModelBase
{
    private readonly SpeechQueue speechQueue;
    private readonly CommandDispatcher dispatcher;
    private readonly VoiceInputSettings settings;
    private readonly MainData mainSettings;
    private readonly ICommand pauseCommand;

    public TaskbarProgressViewModel()
    {
        dispatcher = AppBootstrap.CommandDispatcher;
        speechQueue = AppBootstrap.VoiceOutput;
        settings = AppBootstrap.SettingsRoot.Speech;
        mainSettings = AppBootstrap.SettingsRoot.Device.Main;
        AppBootstrap.CommandDispatcher.StateChanged += OnProgressChanged;
        pauseCommand = new RelayCommand(TogglePause);
    }

    /// <summary>
    /// Example: while speech plays, a press only stops it; with no speech, commands on and dialing
    /// off, both flags go off; with both off, both go on.
    /// </summary>
    private void TogglePause()
    {
        if (speechQueue.HasActiveSpeech)
        {
            speechQueue.StopAll();
            return;
        }

        if (Settings.IsVoiceDialingEnabled || Settings.IsVoiceCommandsEnabled)
        {
            Settings.IsVoiceDialingEnabled = false;
            Settings.IsVoiceCommandsEnabled = false;
            return;
        }

        Settings.IsVoiceDialingEnabled = true;
        Settings.IsVoiceCommandsEnabled = true;
    }

    private void OnProgressChanged(object sender, ProgressEventArgs e)
    {
        AppEnvironment.RunOnUiThread(() => UpdateTaskbar(e), DispatcherPriority.Normal);
    }

    public VoiceInputSettings Settings => settings;
    public MainData MainSettings => mainSettings;

    public TaskbarItemProgressState State { get; private set; }
    public string Description { get; private set; } = ResourceExtensions.GetResource("_Ixrelio");
    public double Value { get; private set; }

    public ICommand PauseCommand => pauseCommand;

    public void UpdateTaskbar(ProgressEventArgs e)
    {
        Application.Current.Resources["LogoBrush"] = StateBrushes.GetStateBrush(e);
        // Raises change notifications for the three bound properties after the logo brush is
        // replaced.
        RaisePropertyChanged(nameof(State), nameof(Description), nameof(Value));

        try
        {
            // The overlay shows the pause icon while speech plays or the speakers are too loud.
            DrawingImage overlay = dispatcher.SpeakersLevel > dispatcher.SpeakersLimit || speechQueue.HasActiveSpeech ? MainWindow.PauseIconSmall : null;
            // Writes only on change, so repeated progress events do not reassign the same overlay.
            if (AppEnvironment.MainWindow.TaskbarItemInfo.Overlay != overlay)
                AppEnvironment.MainWindow.TaskbarItemInfo.Overlay = overlay;

            DrawingImage icon = speechQueue.HasActiveSpeech ? MainWindow.StopIcon : MainWindow.PauseIconLarge;
            // The thumb button switches between stop and pause, and its description is looked up
            // again only when the icon changes.
            if (icon != MainWindow.PauseThumbButton.ImageSource)
            {
                MainWindow.PauseThumbButton.ImageSource = icon;
                MainWindow.PauseThumbButton.Description = ResourceExtensions.GetResource(speechQueue.HasActiveSpeech ? "_Buttons_Stop" : "_Buttons_Pause");
            }
        }
        catch { }
    }
}
#endregion
