using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;
using Ixrelio.Secure;
using Xunit;

[Collection("Program state")]   // the schedule clock, the local-site addresses and AppBootstrap's settings are shared
public class CommandTests
{
    private class FakeNotifier : INotifier
    {
        public readonly List<string> Texts = new List<string>();

        public IntentRequest Notify(string message, NotificationType type = NotificationType.Normal, double duration = 3.0, NotificationAction[] actions = null, bool keepOpen = false)
        {
            lock (Texts)
                Texts.Add(message);
            return new Notification(message, type, duration, actions);
        }
    }

    /// <summary>
    /// The command, dictation and answer services created and initialized as AppBootstrap does,
    /// with the settings files in a temporary folder and one pack in Save.json, which the start's
    /// Bootstrap.LoadSettings loads and indexes.
    /// </summary>
    private class Services
    {
        public readonly FakeNotifier Notifier = new FakeNotifier();
        public readonly SettingsManager Settings = new SettingsManager();
        public readonly SessionStatisticsReporter Statistics = new SessionStatisticsReporter();
        public readonly CommandRegistry Registry = new CommandRegistry();
        public readonly CommandIndex Index = new CommandIndex();
        public readonly CommandProcessor Processor = new CommandProcessor();
        public readonly VoiceTextTyper Typer = new VoiceTextTyper();
        public readonly AnswerResponder Answers = new AnswerResponder();
        public readonly ExecutionContext Context = new PlainTextFormatter();
        public readonly ICommandRunner Runner = new ModeManagerImpl();
        public PhraseProcessor Phrases;

        public Services(Pack pack)
        {
            // The reminder and phrase services start endless background loops; started outside the
            // test's synchronization context, the test does not wait for them.
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try { Build(pack); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
        }

        private void Build(Pack pack)
        {
            var folder = Path.Combine(Path.GetTempPath(), "IxrelioCommandTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Logger log = new NotificationLog();
            // Save.json as the last run left it: the pack, with the voice muted.
            var lastRun = new SettingsManager();
            lastRun.Initialize(log, Path.Combine(folder, "Save.json"), Path.Combine(folder, "DeviceSettings.json"), folder);
            lastRun.LoadGlobalSettings();   // no Save.json yet: the defaults
            lastRun.Data.Packs.Add(pack);
            lastRun.Speech.IsMuteVoice = true;
            lastRun.SaveGlobalSettings();
            Settings.Initialize(log, lastRun.GlobalSaveFilePath, lastRun.DeviceSaveFilePath, folder);

            var speech = new SpeechQueue();
            var dispatcher = new CommandDispatcher();
            var reminders = new ReminderService();
            var router = new IntentRouter();

            ((PlainTextFormatter)Context).Initialize(Settings.Data, new List<IVariable>());
            speech.Initialize(null, Settings.Recognition, Settings.Speech, Notifier, Notifier, log);
            Index.SetPackSource(Settings.Data);
            Processor.Initialize(Runner, Settings, Statistics, new BrowserTransport(), dispatcher, Index, Context, Typer, Registry);
            Typer.Initialize(dispatcher, Settings, Statistics);
            Answers.Initialize(Statistics, Index, speech, Settings.User, Context, Notifier);
            PanelsTests.UseEnglishWords(DateTime.Now);   // the schedule words come from WPF resources otherwise
            reminders.Initialize(Runner, Settings.Data, log);
            Phrases = new PhraseProcessor();
            var matcher = new PhraseMatcher();
            Phrases.Initialize(Notifier, matcher, new ITaskRunner[] { Processor, Answers, Typer });
            router.Initialize(null, Settings, Statistics, speech, Processor, matcher, Phrases, Context, Notifier, Runner);
            ((ModeManagerImpl)Runner).Initialize(router, Context, reminders);
            Assert.True(Bootstrap.LoadSettings(Settings, Index, log));
            Assert.True(Index.InitializationTask.Wait(5000));
        }

        public PendingPhrase Phrase(string text) => new PendingPhrase(text, true, new RecordingSession { Phrase = text });

        /// <summary>Hands a recognized final phrase to PhraseProcessor and waits for its runners to finish.</summary>
        public RecordingSession Recognize(string text, bool waitsReply = false)
        {
            var session = new RecordingSession { WaitsResponseFromAlice = waitsReply };
            Phrases.Save(new PendingPhrase(text, true, session));
            for (int i = 0; i < 500 && session.CommandStatus != CommandStatus.CommandExecuted && session.CommandStatus != CommandStatus.NothingDone; i++)
                System.Threading.Thread.Sleep(10);
            return session;
        }
    }

    private static IxrelioCommand Command(string phrase, params CommandAction[] actions)
    {
        var command = new IxrelioCommand();
        command.Phrases.Add(phrase);
        foreach (var action in actions)
            command.Actions.Add(action);
        return command;
    }

    private static Pack CommandPack()
    {
        var category = new PackCategory();
        category.Commands.Add(Command("remember coffee", new CommandAction(ActionType.VariableSsign, new[] { "drink", "coffee", "", "" })));
        category.Commands.Add(Command("open {app}", new CommandAction(ActionType.Say, new[] { "{verb} {app}", "True" })));
        category.Commands.Add(Command("Start Calculator", new CommandAction(ActionType.Say, new[] { "calculator", "True" })));   // saved with capitals
        var pack = new Pack { IsEnabled = true };
        pack.Categories.Add(category);
        pack.Variables.Add(new StaticVariable("verb", "opening"));   // the pack's static variable, as the Commands tab sets it
        return pack;
    }

    [Fact]
    public void RecognizedPhraseRunsTheCommandFoundByExactPhraseOrByPhraseWithVariable()
    {
        var services = new Services(CommandPack());

        var exact = services.Recognize("Remember coffee");
        Assert.Equal(CommandStatus.CommandExecuted, exact.CommandStatus);
        Assert.Equal("coffee", services.Context.Resolve("{drink}"));

        // A command waiting for a reply gets the spoken text back instead of the speakers.
        Assert.Equal(CommandStatus.CommandExecuted, services.Recognize("open notepad", waitsReply: true).CommandStatus);
        Assert.Equal("opening notepad", services.Processor.Status);
        Assert.Empty(services.Registry.Phrases);
    }

    [Fact]
    public void PhraseSavedWithCapitalsIsFoundBySpokenPhrase()
    {
        var services = new Services(CommandPack());
        services.Settings.Speech.IsVoiceDialingEnabled = false;   // a phrase not found would be typed as dictation

        Assert.Equal(CommandStatus.CommandExecuted, services.Recognize("start calculator", waitsReply: true).CommandStatus);
        Assert.Equal("calculator", services.Processor.Status);
    }

    [Fact]
    public void UnknownPhraseIsRegisteredAndKeywordRuleRejectsPhraseWithoutKeyword()
    {
        var services = new Services(CommandPack());
        services.Settings.Speech.IsVoiceDialingEnabled = false;   // dictation would type the phrase through Windows input

        Assert.Equal(CommandStatus.NothingDone, services.Recognize("make tea").CommandStatus);
        Assert.Equal("make tea", services.Registry.Phrases.Single().Phrase);

        services.Settings.Speech.VoiceCommandMode = (int)VoiceCommandMode.UseKeyword;
        services.Settings.Speech.CommandStarter = "computer/jarvis";
        var withoutKeyword = services.Phrase("remember coffee");
        Assert.False(services.Processor.Run(withoutKeyword, null));
        Assert.Equal(CommandStatus.SettingsConditionsFailed, withoutKeyword.CommandInfo.CommandStatus);
        Assert.False(services.Processor.Run(services.Phrase("computerremember coffee"), null));
        Assert.Equal("{drink}", services.Context.Resolve("{drink}"));

        Assert.Equal(CommandStatus.CommandExecuted, services.Recognize("Jarvis remember coffee").CommandStatus);
        Assert.Equal("coffee", services.Context.Resolve("{drink}"));
    }

    [Fact]
    public void WithVoiceCommandsOffARecognizedPhraseRunsNothingButAVoiceCommandStepRunsIt()
    {
        var services = new Services(CommandPack());
        services.Settings.Speech.IsVoiceDialingEnabled = false;
        services.Settings.Speech.IsVoiceCommandsEnabled = false;   // the F11 hotkey's switch

        var spoken = services.Recognize("remember coffee");
        Assert.Equal(CommandStatus.NothingDone, spoken.CommandStatus);
        Assert.Contains(spoken.Logs, entry => entry.Text.EndsWith("Voice commands are disabled in settings"));
        Assert.Equal("{drink}", services.Context.Resolve("{drink}"));

        Assert.True(services.Runner.ExecuteCommands(new[] { new CommandAction(ActionType.VoiceCommand, new[] { "remember coffee" }) }, new RecordingSession()));
        Assert.Equal("coffee", services.Context.Resolve("{drink}"));
    }

    [Fact]
    public void ConditionStepsPickTheBranchAndLoopsRepeatUntilBreak()
    {
        var services = new Services(new Pack());
        var session = new RecordingSession();
        CommandAction Step(ActionType type, params string[] parameters) => new CommandAction(type, parameters);

        // count = 0; loop 10 times { count += 1; if count == 3 break }; if count > 2 { result = big } else { result = small }
        var actions = new[]
        {
            Step(ActionType.VariableSsign, "count", "0", "", ""),
            Step(ActionType.Loop, "10"),
            Step(ActionType.VariableSsign, "count", "{count}", "1", "1"),
            Step(ActionType.VariableCondition, "count", "1", "3"),
            Step(ActionType.Break),
            Step(ActionType.EndConditionBlock),
            Step(ActionType.EndConditionBlock),
            Step(ActionType.VariableCondition, "count", "2", "2"),
            Step(ActionType.VariableSsign, "result", "big", "", ""),
            Step(ActionType.ElseCondition),
            Step(ActionType.VariableSsign, "result", "small", "", ""),
            Step(ActionType.EndConditionBlock),
        };

        Assert.True(services.Runner.ExecuteCommands(actions, session));
        Assert.Equal("3 big", services.Context.Resolve("{count} {result}"));
        Assert.True(services.Runner.CheckConditions(new[] { Step(ActionType.VariableCondition, "count", "1", "3") }, session));
    }

    [Fact]
    public void EveryPaletteAndPredefinedStepSavesReopensAndIsOneTheRunnerKnows()
    {
        var types = CommandEditorViewModel.ActionCategories.SelectMany(c => c).Concat(CommandEditorViewModel.PredefinedActions).Select(item => item.Value).ToArray();
        // InsertAction gives a new step its type's defaults; the command is saved as JSON and reopened.
        var steps = types.Select(type => new CommandAction(type, ActionDefinitions.GetDefaultParameters(type))).ToArray();
        var reopened = Newtonsoft.Json.JsonConvert.DeserializeObject<CommandAction[]>(Newtonsoft.Json.JsonConvert.SerializeObject(steps));

        Assert.Equal(types, reopened.Select(a => a.Type));
        Assert.All(reopened, a => Assert.NotEqual(Newtonsoft.Json.JsonConvert.SerializeObject(a), a.ToDisplayText()));
        Assert.Equal(42, types.Distinct().Count());   // the palette offers each type of the step table once
    }

    [Fact]
    public void DictationAppliesReplacementRulesAndPausePunctuation()
    {
        var pack = new Pack();
        pack.Rules.Add(new Rule("smiley face", ":-)"));
        pack.IsEnabled = true;
        var services = new Services(pack);
        services.Settings.TextTyping.IsAutomaticOrphographyEnabled = true;
        var session = new RecordingSession();

        services.Typer.PreviousText = "hello";
        Assert.Equal(", world", services.Typer.BuildTypedText("World", 1200, session).Item1);
        Assert.Equal(". Again", services.Typer.BuildTypedText("again", 2500, session).Item1);
        Assert.Equal(" :-)", services.Typer.BuildTypedText("smiley face", 100, session).Item1);
        Assert.Equal("1000,5", services.Typer.BuildTypedText("1 000,5", 100, session).Item1);
    }

    [Fact]
    public void QuestionGetsOneOfItsEnabledConnectedAnswers()
    {
        var pack = new Pack();
        var greeting = new Answer();
        greeting.ActionsArray.Add(new CommandAction(ActionType.Say, new[] { "Hi/Hello" }));
        var disabled = new Answer { IsEnabled = false };
        disabled.ActionsArray.Add(new CommandAction(ActionType.Say, new[] { "Go away" }));
        pack.Answers.Add(greeting);
        pack.Answers.Add(disabled);
        pack.Questions.Add(new Question { Value = "Hi there/Hello there", IsRoot = true, Connections = new[] { greeting.ID, disabled.ID }.GetString() });
        var services = new Services(pack);
        services.Settings.User.UseCommunication = true;

        var question = services.Phrase("Hello there");
        Assert.True(services.Answers.Run(question, null));
        Assert.Equal(CommandStatus.TalkDone, question.CommandInfo.CommandStatus);
        Assert.Contains(services.Notifier.Texts.Last(), new[] { "Hi", "Hello" });
        Assert.Equal(greeting.ID, services.Answers.CurrentAnswer.ID);

        Assert.False(services.Answers.Run(services.Phrase("what time is it"), null));
    }
}
