using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The reminder service and the settings behind the settings page and the first-run steps. Uses
/// PanelsTests' word lists.
/// </summary>
[Collection("Program state")]   // the schedule clock, the local-site addresses and AppBootstrap's settings are shared
public class RemindersAndSettingsTests
{
    class RecordingRunner : ICommandRunner
    {
        public readonly List<CommandAction[]> Runs = new List<CommandAction[]>();
        public bool RegisterCommands(CommandAction[] actions, RecordingSession session) { Runs.Add(actions); return true; }
        public bool ExecuteCommands(CommandAction[] actions, RecordingSession session) => RegisterCommands(actions, session);
        public bool RegisterReplyCommands(CommandAction[] actions, RecordingSession session) => RegisterCommands(actions, session);
        public bool CheckConditions(CommandAction[] actions, RecordingSession session) => true;
        public bool TestCommands(CommandAction[] actions, RecordingSession session) => true;
    }

    [Fact]
    public void ReminderServiceRunsADueEventOnce()
    {
        var now = new DateTime(2030, 1, 10, 12, 0, 0);
        PanelsTests.UseEnglishWords(now);
        var data = new ScriptDocument();
        var runner = new RecordingRunner();
        var reminders = new ReminderService();
        // Initialize starts the endless once-a-second check loop; started outside the test's
        // synchronization context, the test does not wait for it.
        var context = System.Threading.SynchronizationContext.Current;
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        try { reminders.Initialize(runner, data, new NotificationLog()); }
        finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }

        // A ScheduleEvent step "in 10 minutes" followed by the step to run then, as ModeManagerImpl hands it over.
        var say = new CommandAction(ActionType.Say, new[] { "tea is ready" });
        data.Events.Add(new ScheduleParser(new[] { "0", "in 10 minutes" }, new List<CommandAction> { say }));

        reminders.RunDueEvents();
        Assert.Empty(runner.Runs);
        Assert.Single(data.Events);

        ScheduleParser.Clock = () => now.AddMinutes(11);
        reminders.RunDueEvents();
        reminders.RunDueEvents();

        var run = Assert.Single(runner.Runs);
        Assert.Same(say, run.Single());
        Assert.Empty(data.Events);
    }

    static string NewFolder() => Directory.CreateTempSubdirectory("ixrelio-settings").FullName;

    [Fact]
    public void SettingsSavedLoadBackAndACorruptSaveIsRestoredFromItsBackup()
    {
        var folder = NewFolder();
        var global = Path.Combine(folder, "Save.json");
        var device = Path.Combine(folder, "DeviceSettings.json");
        var backups = Path.Combine(folder, "Backups");
        Directory.CreateDirectory(backups);

        var settings = new SettingsManager();
        settings.Initialize(new NotificationLog(), global, device, backups);
        settings.Main.IsDarkMode = true;
        settings.Main.StatusWindowLocation = 2;
        settings.SaveDeviceSettings();
        var reloaded = new SettingsManager();
        reloaded.Initialize(new NotificationLog(), global, device, backups);
        Assert.True(reloaded.Main.IsDarkMode);
        Assert.Equal(2, reloaded.Main.StatusWindowLocation);

        // Saving Save.json also keeps a backup of it.
        settings.User.IsInitialFUECompleted = true;
        Assert.True(settings.SaveGlobalSettings());

        // A damaged Save.json does not load at the start and no save goes over it; the settings
        // page restores the newest backup.
        File.WriteAllText(global, "{\"U\": {");
        Assert.False(Bootstrap.LoadSettings(reloaded, new CommandIndex(), new NotificationLog()));
        Assert.False(reloaded.SaveGlobalSettings());
        Assert.Equal("{\"U\": {", File.ReadAllText(global));
        new BackupFileManager(backups, global, 200).Restore(Directory.GetFiles(backups).Single());
        Assert.True(reloaded.LoadGlobalSettings());
        Assert.True(reloaded.User.IsInitialFUECompleted);
    }

    [Fact]
    public void ResetToDefaultsRestoresTheDefaultValues()
    {
        var settings = new SettingsManager();
        var folder = NewFolder();
        settings.Initialize(new NotificationLog(), Path.Combine(folder, "Save.json"), Path.Combine(folder, "DeviceSettings.json"), folder);

        settings.User.VoiceCommandsRestrictions = null;
        settings.User.IsQAFUECompleted = true;
        settings.User.ResetToDefaults();
        Assert.Equal("Notepad.exe", settings.User.VoiceCommandsRestrictions);
        // First-run flags survive a reset; only the settings page's "show tutorials again" clears them.
        Assert.True(settings.User.IsQAFUECompleted);

        settings.Data.Packs.Add(new Pack());
        settings.Data.ResetToDefaults();
        Assert.Empty(settings.Data.Packs);

        settings.Main.IsDarkMode = true;
        settings.Main.UseStatusWindow = true;
        File.Delete(Path.Combine(folder, "DeviceSettings.json"));
        settings.LoadDeviceSettings();
        Assert.False(settings.Main.IsDarkMode);
        Assert.False(settings.Main.UseStatusWindow);
    }
}
