using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The community jobs (sign-in, publishing, market, votes, statistics, web source) through the
/// program's services against the server stand-in, started on a loopback port. The view models
/// take their services from AppBootstrap, so these tests drive the services under them.
/// </summary>
public class CommunityTests : IAsyncLifetime
{
    Microsoft.AspNetCore.Builder.WebApplication app;
    string url;

    public Task InitializeAsync()
    {
        (app, url) = TestServer.Start();
        return Task.CompletedTask;
    }

    public Task DisposeAsync() => app.StopAsync();

    class RecordingNotifier : INotifier
    {
        public readonly ConcurrentQueue<NotificationType> Types = new ConcurrentQueue<NotificationType>();

        public IntentRequest Notify(string message, NotificationType type = NotificationType.Normal, double duration = 3.0, NotificationAction[] actions = null, bool keepOpen = false)
        {
            Types.Enqueue(type);
            return null;
        }
    }

    internal class TestLog : Logger
    {
        public ConcurrentQueue<NotificationLogEntry> Logs { get; } = new ConcurrentQueue<NotificationLogEntry>();
        public event EventHandler<NotificationLogEntry> AddedNotification;
        public void Log(Exception p0, LogLevel p1 = LogLevel.Normal) => Log(p0.Message, NotificationType.Error, p1);
        public void Log(string p0, NotificationType p1 = default(NotificationType), LogLevel p2 = LogLevel.Normal) => Logs.Enqueue(new NotificationLogEntry(p0, p1, p2));
    }

    (UserSession session, ServerApi api, SettingsManager settings, RecordingNotifier notifier) NewSession()
    {
        var api = new ServerApi(url, url);
        var settings = new SettingsManager();
        var notifier = new RecordingNotifier();
        var session = new UserSession();
        session.Initialize(notifier, settings, api, null);
        return (session, api, settings, notifier);
    }

    static Pack NewPack()
    {
        var command = new IxrelioCommand { Order = 0, Phrases = new List<string> { "open notepad" } };
        command.Actions.Add(new CommandAction(ActionType.Pause, new[] { "100" }));
        var category = new PackCategory { Name = "Tools", Order = 0 };
        category.Commands.Add(command);
        return new Pack
        {
            ID = Guid.NewGuid(),
            Name = "My tools",
            Categories = new ObservableCollection<PackCategory> { category },
            Questions = new ObservableCollection<Question>(),
            Answers = new ObservableCollection<Answer>(),
            Rules = new ObservableCollection<Rule> { new Rule("pls", "please") },
            Variables = new ObservableCollection<StaticVariable>()
        };
    }

    /// <summary>The publisher's way: compare with the server copy, build the request, publish.</summary>
    static Publication[] Publish(ServerApi api, Pack pack)
    {
        var changes = new PackChanges(pack, JsonConvert.DeserializeObject<Pack>(api.GetPack(pack.ID)));
        changes.CalculateChanges();
        Assert.False(changes.ContainsZeroChanges);
        return JsonConvert.DeserializeObject<Publication[]>(api.PublishPack(changes.ToPublishRequest()));
    }

    [Fact]
    public async Task SignedInUserPublishesAndDownloadsAPack()
    {
        var (session, api, settings, _) = NewSession();
        Assert.True(await session.RegisterAsync("alice@example.test", "Alice", "secret"));
        Assert.True(session.IsLoggedIn);
        Assert.Equal(AppLoadState.Loaded, session.LoadState);
        Assert.Equal("Alice", session.User.Name);
        Assert.Equal("alice@example.test", settings.Main.LastProfileEmail);

        // An unknown pack answers null: the publisher compares against no server copy.
        var pack = NewPack();
        var changes = new PackChanges(pack, JsonConvert.DeserializeObject<Pack>(api.GetPack(pack.ID)));
        changes.CalculateChanges();
        Assert.Null(changes.ServerModel);
        Assert.Equal(2, changes.ChangesCount); // the command and the rule
        // The new category unticked, its command ticked: the category goes out with its own name.
        changes.Categories.Single().IsSelected = false;
        Assert.Single(JsonConvert.DeserializeObject<Publication[]>(api.PublishPack(changes.ToPublishRequest())));

        var listed = JsonConvert.DeserializeObject<MarketPack[]>(api.GetMarket(null)).Single(p => p.ID == pack.ID);
        Assert.Equal("Alice", listed.CreatedBy.Name);

        var downloaded = JsonConvert.DeserializeObject<Pack>(api.GetPack(pack.ID));
        Assert.Equal("Tools", downloaded.Categories.Single().Name);
        Assert.Equal(new[] { "open notepad" }, downloaded.Categories.Single().Commands.Single().Phrases);
        Assert.Equal("please", downloaded.Rules.Single().Replacement);
        api.DownloadPack(pack.ID);

        // A second change is compared with the server copy: only the changed command goes out.
        pack.Categories[0].Commands[0].Phrases.Add("start notepad");
        var update = new PackChanges(pack, downloaded);
        update.CalculateChanges();
        Assert.Equal(1, update.ChangesCount);
        Assert.True(update.Categories.Single().Commands.Single().IsPhrasesDifferent);
        JsonConvert.DeserializeObject<Publication[]>(api.PublishPack(update.ToPublishRequest()));

        Assert.Equal(new[] { "open notepad", "start notepad" }, JsonConvert.DeserializeObject<Pack>(api.GetPack(pack.ID)).Categories.Single().Commands.Single().Phrases);
    }

    [Fact]
    public async Task WrongPasswordIsRefusedAndTheRememberedOneSignsIn()
    {
        var (first, _, _, _) = NewSession();
        Assert.True(await first.RegisterAsync("carol@example.test", "Carol", "right"));

        var (session, api, settings, notifier) = NewSession();
        Assert.False(await session.SignInAsync("carol@example.test", "wrong"));
        Assert.False(session.IsLoggedIn);
        Assert.Equal(AppLoadState.Unloaded, session.LoadState);
        Assert.Null(settings.Main.LastProfileEmail);

        // The remembered e-mail and password sign in at start.
        settings.Main.LastProfileEmail = "carol@example.test";
        settings.Main.LastProfilePassword = "right";
        var loaded = new TaskCompletionSource<AppLoadState>();
        var restarted = new UserSession();
        restarted.LoadStateChanged += (s, state) => { if (state != AppLoadState.Loading) loaded.TrySetResult(state); };
        restarted.Initialize(notifier, settings, api, null);
        Assert.Equal(AppLoadState.Loaded, await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal("Carol", restarted.User.Name);
    }

    [Fact]
    public async Task SessionStatisticsReachTheUserProfile()
    {
        var (session, api, settings, _) = NewSession();
        var reporter = new SessionStatisticsReporter();
        reporter.Initialize(api, session, settings);
        reporter.IncrementVoiceCommands();
        reporter.SubmitSession(); // nobody signed in: nothing is sent

        Assert.True(await session.RegisterAsync("dave@example.test", "Dave", "pw"));
        reporter.AddTextDictated(7);
        reporter.SubmitSession();

        var profile = JsonConvert.DeserializeObject<UserProfile>(api.GetUserProfile(session.User.ID));
        Assert.Equal(1, profile.VoiceCommandsDone);
        Assert.Equal(7, profile.TextDictated);
    }

    /// <summary>
    /// PhraseProcessor.Save touches WPF (DispatcherPriority), so the test stops at the phrases
    /// ConfigLoader fetches for it.
    /// </summary>
    [Fact]
    public async Task PhraseTypedOnTheWebSourcePageReachesThisDeviceOnly()
    {
        var api = new ServerApi(url, url);
        var main = new MainData();
        var loader = new ConfigLoader();
        loader.Initialize(new PhraseProcessor(), new RecordingNotifier(), null, null, api, main, new TestLog());

        var address = loader.ConnectionURL;
        Assert.StartsWith(url + "WebSource?key=" + main.ConnectKey, address);
        // The browser side: the page sends the typed phrase to the server.
        using (var browser = new System.Net.Http.HttpClient())
        {
            await browser.GetStringAsync(address + "&phrase=" + Uri.EscapeDataString("open notepad"));
            Assert.Equal(new[] { "open notepad" }, loader.TakePhrases());
            Assert.Empty(loader.TakePhrases());

            // A new key leaves the old page unheard.
            loader.GenerateConnectionKey();
            await browser.GetStringAsync(address + "&phrase=x");
            Assert.Empty(loader.TakePhrases());
        }
    }

    /// <summary>
    /// A click on an author's name (UserViewModel.Navigate) and a publish ask BrowserTransport for
    /// a user's publications; PublicationLoader, joined to it as AppBootstrap joins them, lists
    /// that user's only, and loading more stays in that list.
    /// </summary>
    [Fact]
    public async Task AnAuthorsPublicationsAreListedWhenAsked()
    {
        var (erin, erinApi, _, _) = NewSession();
        Assert.True(await erin.RegisterAsync("erin@example.test", "Erin", "pw"));
        Publish(erinApi, NewPack());
        var (frank, frankApi, _, notifier) = NewSession();
        Assert.True(await frank.RegisterAsync("frank@example.test", "Frank", "pw"));
        var sent = Publish(frankApi, NewPack());

        var transport = new BrowserTransport();
        var loader = new PublicationLoader();
        loader.Configure(frank, new PackStore(), notifier, frankApi, TimeSpan.FromMinutes(1), new TestLog(), transport);

        transport.ShowPublications(erin.User.ID, null);
        for (int i = 0; i < 200 && loader.Publications.Count == 0; i++)
            await Task.Delay(50);
        Assert.Equal(erin.User.ID, Assert.Single(loader.Publications).CreatedBy.ID);
        await loader.AppendAsync();
        Assert.Single(loader.Publications);

        // The publisher hands over the publications it has just sent.
        transport.ShowPublications(frank.User.ID, sent);
        Assert.Equal(sent[0].ID, Assert.Single(loader.Publications).ID);
    }

    /// <summary>
    /// The market's language changes to one nobody has published in: the refresh empties the
    /// list instead of keeping the old language's publications.
    /// </summary>
    [Fact]
    public async Task PublicationsGoWhenTheNewLanguageHasNone()
    {
        var (ivy, api, _, notifier) = NewSession();
        Assert.True(await ivy.RegisterAsync("ivy@example.test", "Ivy", "pw"));
        Publish(api, NewPack());
        var store = new PackStore();
        var loader = new PublicationLoader();
        loader.Configure(ivy, store, notifier, api, TimeSpan.Zero, new TestLog(), new BrowserTransport());
        await loader.RefreshAsync();
        Assert.Single(loader.Publications);

        store.CurrentFilter = "xx";
        await loader.RefreshAsync();
        Assert.Empty(loader.Publications);
    }

    /// <summary>
    /// An installed pack whose server copy is newer (PackStore.NotifyPackUpdateAsync, as the market
    /// refresh calls it): a downloaded command takes the server's phrases, one the user edited keeps
    /// hers and offers the server's (UpdateAvailable).
    /// </summary>
    [Fact]
    public async Task ServerChangesReplaceADownloadedCommandAndAreOfferedForAnEditedOne()
    {
        PanelsTests.BuildServices();
        var (author, api, _, notifier) = NewSession();
        Assert.True(await author.RegisterAsync("gina@example.test", "Gina", "pw"));
        var pack = NewPack();
        pack.Categories[0].Commands.Add(new IxrelioCommand { Order = 1, Phrases = new List<string> { "open news" } });
        Publish(api, pack);

        var (user, userApi, settings, _) = NewSession();
        var local = JsonConvert.DeserializeObject<Pack>(userApi.GetPack(pack.ID));
        settings.Data.Packs.Add(local);
        var kept = local.Categories[0].Commands[0];
        var edited = local.Categories[0].Commands[1];
        Assert.Equal(CommandState.Remote, edited.State);   // as the server sent it
        edited.Phrases = new List<string> { "read the news" };
        edited.State = CommandState.Modified;               // the editor's Save

        pack.Categories[0].Commands[0].Phrases = new List<string> { "open my notepad" };
        pack.Categories[0].Commands[1].Phrases = new List<string> { "open the news" };
        Publish(api, pack);

        var store = new PackStore();
        store.Initialize(user, notifier, userApi, settings, TimeSpan.FromMinutes(1), new TestLog());
        int version = JsonConvert.DeserializeObject<Pack>(userApi.GetPack(pack.ID)).Version;
        store.NotifyPackUpdateAsync(new MarketPack { ID = pack.ID, Version = version });
        for (int i = 0; i < 100 && local.Version != version; i++)
            await Task.Delay(50);

        IxrelioCommand Find(IxrelioCommand command) => local.Categories.SelectMany(c => c.Commands).Single(c => c.ID == command.ID);
        Assert.Equal("open my notepad", Find(kept).Phrases.Single());
        edited = Find(edited);
        Assert.Equal(CommandState.UpdateAvailable, edited.State);   // the row offers Update
        Assert.Equal("read the news", edited.Phrases.Single());
        Assert.Equal("open the news", edited.ServerCommand.Phrases.Single());
    }

    /// <summary>
    /// A server copy that cannot be merged (its new category's Order lies past the local
    /// categories) leaves the local version as it was, so a later refresh tries again.
    /// </summary>
    [Fact]
    public async Task AnUpdateThatFailsToMergeKeepsTheLocalVersion()
    {
        PanelsTests.BuildServices();
        var (author, api, _, notifier) = NewSession();
        Assert.True(await author.RegisterAsync("jack@example.test", "Jack", "pw"));
        var pack = NewPack();
        Publish(api, pack);

        var (user, userApi, settings, _) = NewSession();
        var local = JsonConvert.DeserializeObject<Pack>(userApi.GetPack(pack.ID));
        settings.Data.Packs.Add(local);
        int before = local.Version;
        var more = new PackCategory { Name = "More", Order = 2 };
        more.Commands.Add(new IxrelioCommand { Order = 0, Phrases = new List<string> { "open mail" } });
        pack.Categories.Add(more);
        Publish(api, pack);

        var log = new TestLog();
        var store = new PackStore();
        store.Initialize(user, notifier, userApi, settings, TimeSpan.FromMinutes(1), log);
        store.NotifyPackUpdateAsync(new MarketPack { ID = pack.ID, Version = JsonConvert.DeserializeObject<Pack>(userApi.GetPack(pack.ID)).Version });
        for (int i = 0; i < 100 && !log.Logs.Any(l => l.Level == LogLevel.Normal); i++)
            await Task.Delay(50);
        Assert.Equal(before, local.Version);
    }
}
