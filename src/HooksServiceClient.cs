/*
 * Connects the voice pipeline to a separate hooks process over an IPC pipe. Initialize stores the
 * collaborators. StartHooksAsync then checks every three seconds and, whenever the hooks pipe
 * reports access, launches the helper process and attaches the pipe client. Messages from the
 * helper arrive in HooksTriggered, which starts or stops recording, adjusts dictation state, or
 * toggles a feature setting and shows a notification. When the record button setting changes, the
 * new value is pushed back over the pipe, and a failed send tears the client down and starts it
 * again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;

internal class HooksServiceClient
{
    /// <summary>
    /// Created on the first StartHooks and reused until StopHooks sets it to null; incoming
    /// messages are routed to HooksTriggered.
    /// </summary>
    private IpcClient<HooksMessageType> hooksClient;
    private VoiceInputSettings settings;
    private Logger logger;
    private VoiceTextTyper textTyper;
    private CommandDispatcher dispatcher;
    private INotifier notifier;
    private UserExperienceSettings experienceSettings;

    /// <summary>
    /// Must run before StartHooksAsync, because StartHooks and the pipe callbacks read the fields
    /// set here.
    /// </summary>
    public void Initialize(VoiceInputSettings settings, UserExperienceSettings experienceSettings, VoiceTextTyper textTyper, CommandDispatcher dispatcher, INotifier notifier, Logger logger)
    {
        this.settings = settings;
        this.experienceSettings = experienceSettings;
        this.textTyper = textTyper;
        this.dispatcher = dispatcher;
        this.notifier = notifier;
        this.logger = logger;
    }

    /// <summary>
    /// Runs for the life of the process: any pass that finds access calls StartHooks, then waits
    /// 3000 ms before checking again.
    /// </summary>
    public async void StartHooksAsync()
    {
        while (true)
        {
            if (MemoryPipe.Hooks.HaveAccess)
                StartHooks();
            await Task.Delay(3000);
        }
    }

    private void StartHooks()
    {
        try
        {
            logger.Log("Hooks started", NotificationType.Info, LogLevel.Verbose);
            if (hooksClient == null)
                hooksClient = new IpcClient<HooksMessageType>("IxrelioHookService", HooksTriggered);

            // Starts this same executable with the -hooks switch as the helper; Dispose only
            // releases the Process handle and leaves the child running.
            Process.Start(new ProcessStartInfo(AppEnvironment.ExecutablePath, "-hooks") { UseShellExecute = false })?.Dispose();

            // Removing before adding keeps a single HooksPropChanged subscription however often
            // StartHooks runs.
            settings.PropertyChanged -= HooksPropChanged;
            settings.PropertyChanged += HooksPropChanged;
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Normal);
        }
    }

    /// <summary>
    /// Runs for each message the helper sends; an exception in any branch is swallowed by the empty
    /// catch below.
    /// </summary>
    private void HooksTriggered(HooksMessageType type)
    {
        logger.Log("Hooks:" + type, NotificationType.Info, LogLevel.Verbose);

        try
        {
            switch (type)
            {
                case HooksMessageType.MouseDown:
                    StartRecording();
                    break;

                case HooksMessageType.MouseUp:
                    StopRecording();
                    break;

                // StartSleep marks the next typed text as a continuation, while EndSleep sets
                // PreviousText to a period.
                case HooksMessageType.StartSleep:
                    textTyper.IsContinuation = true;
                    break;

                case HooksMessageType.EndSleep:
                    textTyper.PreviousText = ".";
                    break;

                // Replies by sending the current RecordButton setting back over the pipe.
                case HooksMessageType.ActivationHotkeyDown:
                    hooksClient.Send(settings.RecordButton);
                    break;

                // Each of the three toggle hotkeys acts only while advanced hotkeys are enabled;
                // it flips its flag and reports the new state, On as a Good notification and Off
                // as a Bad one, passing 3 to Notify.
                case HooksMessageType.VoiceDialingHotkeyDown:
                    if (settings.IsAdvancedHotkeysEnabled)
                    {
                        settings.IsVoiceDialingEnabled = !settings.IsVoiceDialingEnabled;
                        if (settings.IsVoiceDialingEnabled)
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_VoiceDialing") + ": " + ResourceExtensions.GetResource("_On"), NotificationType.Good, 3, null, false);
                        else
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_VoiceDialing") + ": " + ResourceExtensions.GetResource("_Off"), NotificationType.Bad, 3, null, false);
                    }
                    break;

                case HooksMessageType.VoiceCommandsHotkeyDown:
                    if (settings.IsAdvancedHotkeysEnabled)
                    {
                        settings.IsVoiceCommandsEnabled = !settings.IsVoiceCommandsEnabled;
                        if (settings.IsVoiceCommandsEnabled)
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_VoiceCommands") + ": " + ResourceExtensions.GetResource("_On"), NotificationType.Good, 3, null, false);
                        else
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_VoiceCommands") + ": " + ResourceExtensions.GetResource("_Off"), NotificationType.Bad, 3, null, false);
                    }
                    break;

                case HooksMessageType.CommunicationHotkeyDown:
                    if (settings.IsAdvancedHotkeysEnabled)
                    {
                        experienceSettings.UseCommunication = !experienceSettings.UseCommunication;
                        if (experienceSettings.UseCommunication)
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_UseCommunication") + ": " + ResourceExtensions.GetResource("_On"), NotificationType.Good, 3, null, false);
                        else
                            notifier.Notify(ResourceExtensions.GetResource("_Settings_Label_UseCommunication") + ": " + ResourceExtensions.GetResource("_Off"), NotificationType.Bad, 3, null, false);
                    }
                    break;
            }
        }
        catch { }
    }

    /// <summary>
    /// Acts only when IsCtrlRecordStarter is set; StopRecording checks the same two settings, so a
    /// down/up pair mutes and then unmutes unless the settings change in between.
    /// </summary>
    public void StartRecording()
    {
        if (settings.IsCtrlRecordStarter)
        {
            if (settings.IsMuteOnCtrlClick)
                AudioControl.TurnMute(true);

            dispatcher.Listen();
        }
    }

    public void StopRecording()
    {
        if (settings.IsCtrlRecordStarter)
        {
            if (settings.IsMuteOnCtrlClick)
                AudioControl.TurnMute(false);

            dispatcher.StopListen();
        }
    }

    /// <summary>
    /// On a RecordButton change the new value is sent; if sending throws, the client is disposed
    /// and StartHooks rebuilds it and relaunches the helper.
    /// </summary>
    private void HooksPropChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals("RecordButton"))
        {
            try
            {
                hooksClient.Send(settings.RecordButton);
            }
            catch
            {
                StopHooks();
                StartHooks();
            }
        }
    }

    /// <summary>
    /// Also detaches HooksPropChanged so a stopped client gets no setting pushes; errors from
    /// disposing are ignored.
    /// </summary>
    public void StopHooks()
    {
        settings.PropertyChanged -= HooksPropChanged;
        try
        {
            hooksClient.Dispose();
        }
        catch { }
        // StartHooks then serves the pipe anew.
        hooksClient = null;
    }
}
