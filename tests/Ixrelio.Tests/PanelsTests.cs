using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// Panels and pages: the schedules of the reminders panel and the help page's change log.
/// </summary>
[Collection("Program state")]   // the schedule clock, the local-site addresses and AppBootstrap's settings are shared
public class PanelsTests
{
    /// <summary>
    /// The word lists as the program gets them: App creates the application and adds the shipped
    /// strings (Resources/Strings.xaml, through Bootstrap.InitializeLocalization), and the reminder
    /// service fills the lists from them (ScheduleVocabulary.Apply).
    /// </summary>
    internal static void UseEnglishWords(DateTime now)
    {
        ScheduleParser.Clock = () => now;
        LoadStrings();
        ScheduleVocabulary.Apply();
    }

    static void LoadStrings()
    {
        if (System.Windows.Application.Current == null)
        {
            new System.Windows.Application();
            Bootstrap.InitializeLocalization();
        }
    }

    /// <summary>
    /// AppBootstrap's services, built as the start builds them: after the strings, with -localSite
    /// (TestServer.PointAtLocalSite) and the data folders in a folder of the tests' own. No
    /// dispatcher runs here, so no synchronization context is current while the loops start.
    /// </summary>
    internal static void BuildServices()
    {
        lock (typeof(PanelsTests))
        {
            LoadStrings();
            var data = Directory.CreateTempSubdirectory("ixrelio-data").FullName;
            AppEnvironment.DataFolder ??= data;
            AppEnvironment.SaveBackupsFolder ??= Path.Combine(data, "SaveBackups");
            AppEnvironment.ImagesFolder ??= Path.Combine(data, "Images");
            AppEnvironment.ResourcesFolder ??= Path.Combine(data, "Resources");
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            RuntimeHelpers.RunClassConstructor(typeof(AppBootstrap).TypeHandle);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    static DateTime Read(ScheduleEventType type, string text)
    {
        var actions = new List<CommandAction> { new CommandAction(ActionType.Say, new[] { "hello" }) };
        return new ScheduleParser(new[] { ((int)type).ToString(), text }, actions).ResultDate;
    }

    [Fact]
    public void ScheduleParserReadsTheSchedulesAStepHolds()
    {
        var now = new DateTime(2030, 1, 10, 12, 0, 0);
        UseEnglishWords(now);

        // A time of day: later today, or tomorrow once it has passed.
        Assert.Equal(new DateTime(2030, 1, 10, 18, 30, 0), Read(ScheduleEventType.SchedulableCommand, "at 18:30"));
        Assert.Equal(new DateTime(2030, 1, 11, 9, 0, 0), Read(ScheduleEventType.SchedulableCommand, "9"));
        // An interval from now.
        Assert.Equal(now.AddMinutes(10), Read(ScheduleEventType.SchedulableCommand, "in 10 minutes"));
        Assert.Equal(now.AddDays(1).Date, Read(ScheduleEventType.SchedulableCommand, "tomorrow"));
        // An empty schedule leaves the date unset, which the reminder service refuses.
        Assert.Equal(default(DateTime), Read(ScheduleEventType.SchedulableCommand, ""));
    }

    /// <summary>
    /// Loading the settings (a restore loads the restored file) refills the data's event list;
    /// the events panel shows the new list and follows it.
    /// </summary>
    [Fact]
    public void EventsPanelFollowsTheEventsOfALoadedSave()
    {
        BuildServices();
        var settings = AppBootstrap.SettingsRoot;
        var say = new List<CommandAction> { new CommandAction(ActionType.Say, new[] { "tea" }) };
        var when = DateTime.Today.AddDays(3);
        settings.Data.Events.Add(new ScheduleParser { ResultDate = when, Actions = say });
        settings.SaveGlobalSettings();
        settings.Data.Events.Clear();
        var panel = new EventsViewModel();
        Assert.Empty(panel.Events);

        settings.LoadGlobalSettings();

        Assert.Equal(when, Assert.Single(panel.Events).Model.ResultDate);
        settings.Data.Events.Clear();
        Assert.Empty(panel.Events);
    }

    /// <summary>
    /// The events panel sorts its events by date, and an event more than a day ahead shows its
    /// date until it comes within a day, then counts down.
    /// </summary>
    [Fact]
    public async Task EventsPanelListsEventsByDateAndCountsDownOnceWithinADay()
    {
        BuildServices();
        var now = new DateTime(2030, 12, 20, 12, 0, 0);
        ScheduleParser.Clock = () => now;
        try
        {
            var say = new List<CommandAction> { new CommandAction(ActionType.Say, new[] { "tea" }) };
            var events = AppBootstrap.SettingsRoot.Data.Events;
            events.Clear();
            var panel = new EventsViewModel();
            var later = new DateTime(2031, 1, 5, 9, 0, 0);
            var sooner = new DateTime(2030, 12, 22, 9, 0, 0);
            events.Add(new ScheduleParser { ResultDate = later, Actions = say });
            events.Add(new ScheduleParser { ResultDate = sooner, Actions = say });

            // The view sorts by the value its sort description names, as WPF's view does.
            var path = Assert.Single(panel.EventsView.SortDescriptions).PropertyName;
            object SortValue(object item) => path.Split('.').Aggregate(item, (o, name) => o.GetType().GetProperty(name).GetValue(o));
            Assert.Equal(new[] { sooner, later }, panel.Events.OrderBy(SortValue).Select(e => e.Model.ResultDate));

            var item = panel.Events.Single(e => e.Model.ResultDate == sooner);
            Assert.Equal(item.When, item.HowMuch);
            now = sooner.AddHours(-1);
            var refreshed = false;
            item.PropertyChanged += (s, e) => refreshed |= e.PropertyName == "HowMuch";
            for (int i = 0; i < 30 && !refreshed; i++)
                await Task.Delay(100);
            Assert.True(refreshed);
            Assert.Equal("01:00:00", item.HowMuch);
            events.Clear();
        }
        finally
        {
            ScheduleParser.Clock = () => DateTime.Now;
        }
    }

    /// <summary>
    /// The help page reads the change log through ServerApi.GetChangelog and parses it into
    /// ChangeLog items.
    /// </summary>
    [Fact]
    public async Task ChangeLogReadFromTheServerListsItsReleases()
    {
        var data = Directory.CreateTempSubdirectory("ixrelio-changelog").FullName;
        File.WriteAllText(Path.Combine(data, "changelog.json"),
            "[{\"Version\":\"1.2\",\"Date\":\"2030-01-05T00:00:00\",\"ChangeLogItems\":[\"Reminders\",\"Gifts\"]}," +
            "{\"Version\":\"1.1\",\"Date\":\"2029-12-01T00:00:00\",\"ChangeLogItems\":[\"Help page\"]}]");
        var (app, url) = TestServer.Start(data);
        try
        {
            var server = new ServerApi(url, url);
            var first = JsonConvert.DeserializeObject<List<ChangeLog>>(server.GetChangelog(0, 5));
            var next = JsonConvert.DeserializeObject<List<ChangeLog>>(server.GetChangelog(2, 5));

            Assert.Equal(new[] { "1.2", "1.1" }, first.ConvertAll(c => c.Version));
            Assert.Equal(new DateTime(2030, 1, 5), first[0].Date);
            Assert.Equal(new[] { "Reminders", "Gifts" }, first[0].ChangeLogItems);
            // An empty page tells the help page the log is over.
            Assert.Empty(next);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    /// <summary>
    /// The log tab: its viewer and scroll host handed over as LoggerControl does when loaded; an
    /// entry on the program's log appears as a paragraph, and Clear takes it out of the document.
    /// </summary>
    [Fact]
    public async Task LogEntryAppearsInTheLogViewer()
    {
        BuildServices();
        var viewer = new System.Windows.Controls.FlowDocumentScrollViewer { Document = new System.Windows.Documents.FlowDocument() };
        var log = new LogViewModel();
        log.FlowDocument = viewer;
        log.Scroll = Jaldenex.WPF.Controls.UIElementExtensions.GetScrollViewer(viewer);
        log.RefreshDocument();

        var text = "Log viewer test " + Guid.NewGuid();
        AppBootstrap.Logger.Log(text);
        // Other services log as they start, on pool threads here (there is no UI thread), so the
        // document is read from a copy.
        System.Windows.Documents.Run Shown() => viewer.Document.Blocks.ToArray().OfType<System.Windows.Documents.Paragraph>()
            .Select(p => p.Inlines.FirstInline).OfType<System.Windows.Documents.Run>().FirstOrDefault(r => r.Text.EndsWith(text));
        for (int i = 0; i < 100 && Shown() == null; i++)
            await Task.Delay(50);
        Assert.NotNull(Shown());

        log.ClearCommand.Execute(null);
        Assert.Null(Shown());
        log.CleanUp();
    }
}
