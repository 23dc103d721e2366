/*
 * Holds a static registry of named variables, grouped into settings, browser, session, time and
 * system lists. Each DelegateVariable entry pairs a name with a read-only getter and a localized
 * description. Each ReadWriteVariable entry also takes a setter that receives a string. The
 * lambdas run only when a variable is read or written, so they see live application state at that
 * moment rather than values captured at startup. The static constructor concatenates the groups
 * into AllVariables after every field initializer has run.
 */
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;
using Jaldenex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

internal static class VariableRegistry
{
    /// <summary>
    /// Starts empty and is filled only by the static constructor. Field initializers run in textual
    /// order before the constructor body, so every group list already exists when it is appended
    /// here.
    /// </summary>
    public static readonly List<IVariable> AllVariables = new List<IVariable>();

    /// <summary>
    /// Every getter reads AppBootstrap.BrowserClient at call time, so a client that is replaced
    /// later is still picked up.
    /// </summary>
    public static readonly List<IVariable> BrowserVariables = new List<IVariable>()
    {
        new DelegateVariable("BrowserURL", () => AppBootstrap.BrowserClient.CurrentUrl, ResourceExtensions.GetResource("_Variables_BrowserURL")),
        new DelegateVariable("BrowserCurrentSelector", () => AppBootstrap.BrowserClient.CurrentSelector, ResourceExtensions.GetResource("_Variables_BrowserCurrentSelector")),
        new DelegateVariable("BrowserCurrentSelectorIndex", () => AppBootstrap.BrowserClient.CurrentSelectedIndex, ResourceExtensions.GetResource("_Variables_BrowserCurrentSelectorIndex")),
        new DelegateVariable("BrowserCurrentSelectorText", () => AppBootstrap.BrowserClient.CurrentSelectorText, ResourceExtensions.GetResource("_Variables_BrowserCurrentSelectorText")),
        new DelegateVariable("BrowserSelectedText", () => AppBootstrap.BrowserClient.SelectedText, ResourceExtensions.GetResource("_Variables_BrowserSelectedText"))
    };

    /// <summary>
    /// The names here come from resources, unlike most other groups. A lookup such as "hour"
    /// therefore depends on the active language. All entries share one description.
    /// </summary>
    public static readonly List<IVariable> TimeVariables = new List<IVariable>()
    {
        new DelegateVariable(ResourceExtensions.GetResource("_Second"), () => DateTime.Now.Second.ToString(), ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Minute"), () => DateTime.Now.Minute.ToString(), ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Hour"), () => DateTime.Now.Hour.ToString(), ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Day"), () => DateTime.Now.Day.ToString(), ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Month"), () => ResourceExtensions.GetResource("_Months").Split(new[] { "," })[DateTime.Now.Month - 1], ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Year"), () => DateTime.Now.Year.ToString(), ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_DayOfWeek"), () => ResourceExtensions.GetResource("_WeekDays").Split(new[] { "," })[(int)DateTime.Now.DayOfWeek], ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Date"), () => DateTime.Now.Day + " " + ResourceExtensions.GetResource("_Months").Split(new[] { "," })[DateTime.Now.Month - 1] + " " + DateTime.Now.Year, ResourceExtensions.GetResource("_Variables_CurrentTime")),
        new DelegateVariable(ResourceExtensions.GetResource("_Time"), () => DateTime.Now.Hour + " " + DateTime.Now.Minute, ResourceExtensions.GetResource("_Variables_CurrentTime"))
    };

    /// <summary>
    /// Phrase, PrevPhrase and Response read and write CommandProcessor properties directly.
    /// Clipboard goes through ClipboardAccess.
    /// </summary>
    public static readonly List<IVariable> SessionVariables = new List<IVariable>()
    {
        new ReadWriteVariable("Phrase", () => AppBootstrap.CommandProcessor.Phrase, s => AppBootstrap.CommandProcessor.Phrase = s, ResourceExtensions.GetResource("_Variables_Phrase")),
        new ReadWriteVariable("PrevPhrase", () => AppBootstrap.CommandProcessor.PreviousPhrase, s => AppBootstrap.CommandProcessor.PreviousPhrase = s, ResourceExtensions.GetResource("_Variables_PrevPhrase")),
        new ReadWriteVariable("ConnectKey", () => AppBootstrap.SettingsRoot.Main.ConnectKey, s => AppBootstrap.SettingsRoot.Main.ConnectKey = s, ResourceExtensions.GetResource("_Variables_ConnectKey")),
        new ReadWriteVariable("Response", () => AppBootstrap.CommandProcessor.Status, s => AppBootstrap.CommandProcessor.Status = s, ResourceExtensions.GetResource("_Variables_Response")),
        new ReadWriteVariable("Clipboard", () => ClipboardAccess.GetText(), s => ClipboardAccess.SetText(s), ResourceExtensions.GetResource("_Variables_Clipboard")),
        new DelegateVariable(ResourceExtensions.GetResource("_Version"), () => AppEnvironment.Version, ResourceExtensions.GetResource("_Variables_Version")),
        new DelegateVariable(ResourceExtensions.GetResource("_Name"), () => AppBootstrap.UserSession.User?.Name, ResourceExtensions.GetResource("_Variables_Name")),
        new DelegateVariable(ResourceExtensions.GetResource("_Email"), () => AppBootstrap.UserSession.Email, ResourceExtensions.GetResource("_Variables_Email")),
        new ReadWriteVariable("LastEventDateTime", () => AppBootstrap.SettingsRoot.Data.Events.LastOrDefault()?.ResultDate.ToString(CultureInfo.CurrentCulture) ?? "", s => AppBootstrap.SettingsRoot.Data.Events.LastOrDefault()?.Parse(s), ResourceExtensions.GetResource("_Variables_LastEventDateTime")),
        new ReadWriteVariable("CancelLastEvent", () => "", s => { if (AppBootstrap.SettingsRoot.Data.Events.Count > 0) { AppEnvironment.RunOnUiThread(() => AppBootstrap.SettingsRoot.Data.Events.RemoveAt(AppBootstrap.SettingsRoot.Data.Events.Count - 1), DispatcherPriority.Normal); } }, ResourceExtensions.GetResource("_Variables_CancelLastEvent")),
        new DelegateVariable("MsAfterPhrase", () => AppBootstrap.CommandProcessor.LastElapsedMs.ToString(), ResourceExtensions.GetResource("_Variables_MsAfterPhrase")),
        new DelegateVariable("ActiveCommandsCount", () => ActiveCommands.Count.ToString(), ResourceExtensions.GetResource("_Variables_ActiveCommandsCount"))
    };

    /// <summary>
    /// Folder entries resolve paths through Environment on every read. Mouse and window entries
    /// query the cursor or foreground window afresh on each call.
    /// </summary>
    public static readonly List<IVariable> SystemVariables = new List<IVariable>()
    {
        new DelegateVariable("MachineName", () => Environment.MachineName, ResourceExtensions.GetResource("_Variables_MachineName")),
        new DelegateVariable("WindowsUser", () => Environment.UserName, ResourceExtensions.GetResource("_Variables_WindowsUser")),
        new DelegateVariable("System", () => Environment.SystemDirectory, ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("Windows", () => Environment.GetFolderPath(Environment.SpecialFolder.Windows), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("ProgramFiles", () => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("ProgramFilesX86", () => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("StartMenu", () => Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("Profile", () => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("AppData", () => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("Desktop", () => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("MyDocuments", () => Environment.GetFolderPath(Environment.SpecialFolder.Personal), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("MyPictures", () => Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("MyMusic", () => Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("MyVideos", () => Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), ResourceExtensions.GetResource("_Variables_WindowsFolderPath")),
        new DelegateVariable("MouseX", () => { MouseWindowInfo.GetCursorPos(out MouseWindowInfo.ScreenPoint point); return point.X.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("MouseY", () => { MouseWindowInfo.GetCursorPos(out MouseWindowInfo.ScreenPoint point); return point.Y.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("ActiveWindowX", () => { MouseWindowInfo.GetWindowRect(MouseWindowInfo.GetForegroundWindow(), out MouseWindowInfo.WindowRect point); return point.Left.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("ActiveWindowY", () => { MouseWindowInfo.GetWindowRect(MouseWindowInfo.GetForegroundWindow(), out MouseWindowInfo.WindowRect point); return point.Top.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("ActiveWindowWidth", () => { MouseWindowInfo.GetWindowRect(MouseWindowInfo.GetForegroundWindow(), out MouseWindowInfo.WindowRect point); return point.Width.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("ActiveWindowHeight", () => { MouseWindowInfo.GetWindowRect(MouseWindowInfo.GetForegroundWindow(), out MouseWindowInfo.WindowRect point); return point.Height.ToString(); }, ResourceExtensions.GetResource("_Variables_MousePosition")),
        new DelegateVariable("ActiveProcess", () => { ActiveProcessInfo.Refresh(); return ActiveProcessInfo.ProcessName; }, ResourceExtensions.GetResource("_Variables_ActiveProcess"))
    };

    /// <summary>
    /// Most entries read and write through Settings, which resolves AppBootstrap.SettingsRoot at
    /// call time. Boolean settings round-trip as "True" or "False" via ToString. Convert.ToBoolean
    /// accepts either case but throws FormatException on other text such as "yes" or "1".
    /// </summary>
    public static readonly List<IVariable> SettingVariables = new List<IVariable>()
    {
        new ReadWriteVariable("IsVoiceCommandsEnabled", () => Settings.Speech.IsVoiceCommandsEnabled.ToString(), s => Settings.Speech.IsVoiceCommandsEnabled = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsVoiceDialingEnabled", () => Settings.Speech.IsVoiceDialingEnabled.ToString(), s => Settings.Speech.IsVoiceDialingEnabled = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("UseCommunication", () => Settings.User.UseCommunication.ToString(), s => Settings.User.UseCommunication = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("UseStatusWindow", () => Settings.Main.UseStatusWindow.ToString(), s => Settings.Main.UseStatusWindow = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsKeyboardInputEnabled", () => Settings.User.IsKeyboardInputEnabled.ToString(), s => Settings.User.IsKeyboardInputEnabled = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("TextToSpeechService", () => Settings.Recognition.TextToSpeechService.ToString(), s => Settings.Recognition.TextToSpeechService = (VoiceService)Enum.Parse(typeof(VoiceService), s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("CommandStarter", () => Settings.Speech.CommandStarter, s => Settings.Speech.CommandStarter = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("TypeStarter", () => Settings.Speech.TypingKeywords, s => Settings.Speech.TypingKeywords = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsCtrlRecordStarter", () => Settings.Speech.IsCtrlRecordStarter.ToString(), s => Settings.Speech.IsCtrlRecordStarter = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsMuteOnCtrlClick", () => Settings.Speech.IsMuteOnCtrlClick.ToString(), s => Settings.Speech.IsMuteOnCtrlClick = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsAutomaticOrphographyEnabled", () => Settings.TextTyping.IsAutomaticOrphographyEnabled.ToString(), s => Settings.TextTyping.IsAutomaticOrphographyEnabled = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsWindowHidden", () => (!AppEnvironment.MainWindow.IsVisible).ToString(), s => AppEnvironment.RunOnUiThread(() => { if (Convert.ToBoolean(s)) { AppEnvironment.MainWindow.Hide(); } else { AppEnvironment.MainWindow.Show(); if (AppEnvironment.MainWindow.WindowState == WindowState.Minimized) { AppEnvironment.MainWindow.WindowState = WindowState.Normal; } AppEnvironment.MainWindow.Activate(); } }, DispatcherPriority.Normal), ResourceExtensions.GetResource("_Variables_IsWindowHidden")),
        new ReadWriteVariable("VoiceCommandsMode", () => Settings.Speech.VoiceCommandMode.ToString(), s => Settings.Speech.VoiceCommandMode = Convert.ToInt32(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("TextTypingMode", () => Settings.Speech.TextTypingMode.ToString(), s => Settings.Speech.TextTypingMode = Convert.ToInt32(s), ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("GoogleRecognitionLanguage", () => Settings.Recognition.GoogleRecognitionLanguage, s => Settings.Recognition.GoogleRecognitionLanguage = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("BingRecognitionLanguage", () => Settings.Recognition.BingRecognitionLanguage, s => Settings.Recognition.BingRecognitionLanguage = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("YandexLanguage", () => Settings.Recognition.YandexLanguage, s => Settings.Recognition.YandexLanguage = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("MicrosoftLanguage", () => Settings.Recognition.MicrosoftLanguage, s => Settings.Recognition.MicrosoftLanguage = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("VoiceRssLanguage", () => Settings.Recognition.VoiceRssLanguage, s => Settings.Recognition.VoiceRssLanguage = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("AcapelaVoice", () => Settings.Recognition.AcapelaVoice, s => Settings.Recognition.AcapelaVoice = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("ISpeechVoice", () => Settings.Recognition.ISpeechVoice, s => Settings.Recognition.ISpeechVoice = s, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsMuteVoice", () => Settings.Speech.IsMuteVoice.ToString(), s => Settings.Speech.IsMuteVoice = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_IsMuteVoice")),
        new ReadWriteVariable("AudioDevice", () => Settings.Device.Audio.AudioDevice?.Name ?? "None", s => { if (int.TryParse(s, out int num) && num >= 0 && num < AppBootstrap.AudioInput.AudioDevices.Count) { AppEnvironment.RunOnUiThread(() => Settings.Device.Audio.AudioDevice = AppBootstrap.AudioInput.AudioDevices[num], DispatcherPriority.Normal); } else { NamedEntry v = AppBootstrap.AudioInput.AudioDevices.FirstOrDefault(a => a.Name.Contains(s)); if (v != null) { AppEnvironment.RunOnUiThread(() => Settings.Device.Audio.AudioDevice = v, DispatcherPriority.Normal); } } }, ResourceExtensions.GetResource("_Variables_Settings")),
        new ReadWriteVariable("IsPauseRecordingOnLoudSound", () => Settings.Speech.IsPauseRecordingOnLoudSound.ToString(), s => Settings.Speech.IsPauseRecordingOnLoudSound = Convert.ToBoolean(s), ResourceExtensions.GetResource("_Variables_Settings"))
    };

    /// <summary>
    /// The append order fixes the order of AllVariables: settings, browser, session, time, then
    /// system. Names are not de-duplicated here, so a resource-based time name that equals another
    /// entry's name would appear twice.
    /// </summary>
    static VariableRegistry()
    {
        AllVariables.AddRange(SettingVariables);
        AllVariables.AddRange(BrowserVariables);
        AllVariables.AddRange(SessionVariables);
        AllVariables.AddRange(TimeVariables);
        AllVariables.AddRange(SystemVariables);
    }

    /// <summary>
    /// Shorthand used inside the settings lambdas. Because it is a property rather than a stored
    /// field, each read or write goes to the SettingsRoot instance that is current at that moment.
    /// </summary>
    public static SettingsManager Settings => AppBootstrap.SettingsRoot;
}
