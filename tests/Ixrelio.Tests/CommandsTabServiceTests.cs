using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;
using Xunit;

/// <summary>
/// Commands tab (J15–J20) through the services under the view models. PacksViewModel and the editor
/// go through AppBootstrap, which cannot start here, so their jobs are driven through
/// SettingsManager and CommandIndex, created the way AppBootstrap creates them.
/// </summary>
public class CommandsTabServiceTests
{
    /// <summary>Settings files in a folder of their own, as AppBootstrap keeps them in the data folder.</summary>
    private static SettingsManager NewSettings()
    {
        var folder = Directory.CreateTempSubdirectory("ixrelio-settings").FullName;
        var settings = new SettingsManager();
        settings.Initialize(new NotificationLog(), Path.Combine(folder, "Save.json"), Path.Combine(folder, "DeviceSettings.json"), folder);
        return settings;
    }

    [Fact]
    public void PackWithCategoryAndCommandSurvivesSaveAndReload()
    {
        var settings = NewSettings();

        // What PacksViewModel.AddPack and CommandEditorViewModel.Save put in the pack.
        var pack = new Pack { Name = "My pack", Culture = "en-US", IsEnabled = true };
        var category = new PackCategory { Name = "Common" };
        var command = new IxrelioCommand { State = CommandState.New };
        command.Phrases.AddRange(new[] { "open notepad", "start notepad" });
        command.Actions.Add(new CommandAction(ActionType.Open, new[] { "notepad.exe", "" }));
        command.Actions.Add(new CommandAction(ActionType.Pause, new[] { "100", "0" }));
        category.Commands.Add(command);
        pack.Categories.Add(category);
        settings.Data.Packs.Add(pack);
        Assert.True(settings.SaveGlobalSettings());

        var reloaded = new SettingsManager();
        reloaded.Initialize(new NotificationLog(), settings.GlobalSaveFilePath, settings.DeviceSaveFilePath, Path.GetDirectoryName(settings.GlobalSaveFilePath));
        reloaded.LoadGlobalSettings();
        var loaded = reloaded.Data.Packs.Single(p => p.ID == pack.ID).Categories.Single().Commands.Single();
        Assert.Equal(command.ID, loaded.ID);
        Assert.Equal(new[] { "open notepad", "start notepad" }, loaded.Phrases);
        Assert.Equal(new[] { ActionType.Open, ActionType.Pause }, loaded.Actions.Select(a => a.Type));
        Assert.Equal(new[] { "100", "0" }, loaded.Actions[1].Parameters);
    }

    [Fact]
    public void EditorPhraseWithVariableIsMatchedAndGivesItsValue()
    {
        // CommandEditorViewModel.Save indexes the saved command; ValidatePhrases then finds it.
        var index = new CommandIndex();
        var command = new IxrelioCommand();
        command.Phrases.Add("open site {site}");
        command.Actions.Add(new CommandAction(ActionType.OpenWebsite, new[] { "https://{site}" }));
        index.IndexCommand(command);

        Assert.Null(index.GetCommandsByPhrase("open site {site}"));
        var match = index.GetPhraseMatches("open site example.org").Single();
        Assert.Same(command, match.Command);
        var variable = match.GetStaticVariables("open site example.org").Single();
        Assert.Equal("site", variable.Key);
        Assert.Equal("example.org", variable.Value);

        // Unindexing before a save replaces the phrases, so an edited command is not found twice.
        index.UnindexCommand(command);
        Assert.Empty(index.GetPhraseMatches("open site example.org"));
    }

    [Fact]
    public void PhraseWithBracesButNoValidVariableIsRefused()
    {
        // ValidatePhrases marks a phrase with braces that hold no variable name as an error.
        Assert.True(PatternHelper.ContainsPlaceholder("open {site}"));
        Assert.False(PatternHelper.ContainsPlaceholder("open {}"));
        Assert.False(PatternHelper.ContainsPlaceholder("   "));
    }

    [Fact]
    public void AQuestionConnectedToAnAnswerReachesItUntilItsPackGoes()
    {
        var index = new CommandIndex();
        var answer = new Answer { ActionsArray = new System.Collections.Generic.List<CommandAction> { new CommandAction(ActionType.SetResponse, new[] { "Fine, thanks" }) } };
        // A question saved connected to the answer (QuestionAnswerViewModel keeps the answer's ID in its Connections).
        var question = new Question { Value = "how are you", IsRoot = true, Connections = new[] { answer.ID }.GetString() };
        var pack = new Pack();
        pack.Answers.Add(new Answer());
        pack.Answers.Add(answer);
        pack.Questions.Add(question);
        var settings = NewSettings();
        index.SetPackSource(settings.Data);
        Assert.True(Bootstrap.LoadSettings(settings, index, new NotificationLog()));
        Assert.True(index.InitializationTask.Wait(5000));
        settings.Data.Packs.Add(pack);   // added after the start, as the Commands tab adds a pack
        pack.Answers.Move(1, 0);   // the answers reordered

        var found = index.GetQuestionsByKey("how are you").Single();
        Assert.Same(answer, index.GetAnswersById(found.Connections.GetGuids()).Single());

        // The packs replaced, and then emptied as a settings load empties them: the pack's question and answer go with it.
        settings.Data.Packs = new ObservableCollection<Pack>();
        Assert.Empty(index.GetQuestionsByKey("how are you"));
        Assert.Empty(index.GetAnswersById(found.Connections.GetGuids()));
        settings.Data.Packs.Add(pack);
        Assert.Same(answer, index.GetAnswersById(found.Connections.GetGuids()).Single());
        settings.Data.Packs.Clear();
        Assert.Empty(index.GetAnswersById(found.Connections.GetGuids()));
    }

    [Fact]
    public void ReplacementRulesKeepExactlyOneBlankRule()
    {
        var rules = new RuleListViewModel();
        var packRules = new ObservableCollection<Rule> { new Rule("colour", "color"), new Rule("", ""), new Rule("", "") };

        rules.SetRules(packRules);

        Assert.Equal(2, packRules.Count);
        Assert.Equal("colour", packRules[0].Word);
        rules.RuleViewModels[0].RemoveCommand.Execute(null);
        Assert.Single(packRules);
        Assert.True(packRules[0].Word.IsVoid());
    }

    internal class SilentNotifier : INotifier
    {
        public IntentRequest Notify(string message, NotificationType type = NotificationType.Normal, double duration = 3.0, NotificationAction[] actions = null, bool keepOpen = false)
            => new Notification(message, type, duration, actions);
    }

    [Fact]
    public void CopiedCommandPastedIntoAnotherCategoryKeepsItsActionsUnderANewId()
    {
        var settings = NewSettings();
        var clipboard = new ClipboardViewModel();
        clipboard.Initialize(settings, new SilentNotifier(), new NotificationLog());

        var source = new PackCategory { Name = "Source" };
        var target = new PackCategory { Name = "Target" };
        var command = new IxrelioCommand();
        command.Phrases.Add("open mail");
        command.Actions.Add(new CommandAction(ActionType.Pause, new[] { "100", "0" }));
        source.Commands.Add(command);
        var pack = new Pack();
        pack.Categories.Add(source);
        pack.Categories.Add(target);
        settings.Data.Packs.Add(pack);

        clipboard.CopyCommand(command);
        clipboard.PasteCommandIntoCategory(target);
        var pasted = target.Commands.Single();
        Assert.NotEqual(command.ID, pasted.ID);
        Assert.NotSame(command.Actions[0], pasted.Actions[0]);
        Assert.Equal(new[] { "100", "0" }, pasted.Actions[0].Parameters);
        Assert.Same(command, source.Commands.Single());

        // A cut command moves: it leaves its category and keeps its ID.
        clipboard.CutCommand(command);
        clipboard.PasteCommandIntoCategory(target);
        Assert.Empty(source.Commands);
        Assert.Contains(command, target.Commands);

        // Cut and pasted after the last command of its own category, it lands right after it.
        clipboard.CutCommand(command);
        clipboard.PasteCommandAfter(pasted);
        Assert.Equal(new[] { pasted, command }, target.Commands);
    }

    [Fact]
    public void CutCategoryPastedInItsOwnPackKeepsItsCommands()
    {
        var settings = NewSettings();
        var clipboard = new ClipboardViewModel();
        clipboard.Initialize(settings, new SilentNotifier(), new NotificationLog());
        var first = new PackCategory { Name = "First" };
        var cut = new PackCategory { Name = "Cut" };
        var command = new IxrelioCommand();
        cut.Commands.Add(command);
        var pack = new Pack();
        pack.Categories.Add(first);
        pack.Categories.Add(cut);
        settings.Data.Packs.Add(pack);

        // After its own command, after the category before it and into its own pack, it does not
        // merge into itself by name: it is kept once, with its one command, and into its own pack
        // it moves to the top.
        clipboard.CutCategory(cut);
        clipboard.PasteCategoryAfterCommand(command);
        Assert.Equal(new[] { first, cut }, pack.Categories);
        clipboard.CutCategory(cut);
        clipboard.PasteCategoryAfterCategory(first);
        Assert.Equal(new[] { first, cut }, pack.Categories);
        clipboard.CutCategory(cut);
        clipboard.PasteCategoryIntoPack(pack);
        Assert.Equal(new[] { cut, first }, pack.Categories);
        Assert.Same(command, cut.Commands.Single());

        // Moved up in its own pack, a category lands right after its anchor with its commands.
        var last = new PackCategory { Name = "Last" };
        last.Commands.Add(new IxrelioCommand());
        last.Commands.Add(new IxrelioCommand());
        pack.Categories.Add(last);
        clipboard.CutCategory(last);
        clipboard.PasteCategoryAfterCommand(command);
        Assert.Equal(new[] { cut, last, first }, pack.Categories);
        Assert.Equal(2, last.Commands.Count);
        clipboard.CutCategory(first);
        clipboard.PasteCategoryAfterCategory(cut);
        Assert.Equal(new[] { cut, first, last }, pack.Categories);
    }

    [Fact]
    public void CopiedPackIsPastedAfterItsAnchorAndAnnounced()
    {
        var settings = NewSettings();
        var log = new CommunityTests.TestLog();
        var clipboard = new ClipboardViewModel();
        clipboard.Initialize(settings, new SilentNotifier(), log);
        var first = new Pack { Name = "First" };
        var last = new Pack { Name = "Last" };
        settings.Data.Packs.Add(first);
        settings.Data.Packs.Add(last);

        clipboard.CopyPack(first);
        clipboard.PastePackAfter(first);

        Assert.Equal(3, settings.Data.Packs.Count);
        Assert.Same(clipboard.CopiedPack, settings.Data.Packs[1]);
        Assert.Equal(2, log.Logs.Count);   // "_PackCopied", then "_PackPasted"

        // Renamed, then pasted again: the new paste is a pack of its own and the first keeps its name.
        settings.Data.Packs[1].Name = "Renamed";
        clipboard.PastePackAfter(first);
        Assert.Equal(4, settings.Data.Packs.Count);
        Assert.NotSame(settings.Data.Packs[1], settings.Data.Packs[2]);
        Assert.Equal("Renamed", settings.Data.Packs[2].Name);
    }

    [Fact]
    public void ExportedCommandIsImportedAfterItsTwinAndBadClipboardTextIsRefused()
    {
        var settings = NewSettings();
        var log = new CommunityTests.TestLog();
        var clipboard = new ClipboardViewModel();
        clipboard.Initialize(settings, new SilentNotifier(), log);

        var category = new PackCategory();
        var first = new IxrelioCommand();
        first.Phrases.Add("open mail");
        first.Actions.Add(new CommandAction(ActionType.Pause, new[] { "100", "0" }));
        var last = new IxrelioCommand();
        category.Commands.Add(first);
        category.Commands.Add(last);
        var pack = new Pack();
        pack.Categories.Add(category);
        settings.Data.Packs.Add(pack);

        clipboard.ExportCommand(first);
        clipboard.ImportCommandAfter(first);
        Assert.Equal(3, category.Commands.Count);
        var imported = category.Commands[1];
        Assert.NotEqual(first.ID, imported.ID);
        Assert.Equal(new[] { "open mail" }, imported.Phrases);
        Assert.Equal(new[] { "100", "0" }, imported.Actions.Single().Parameters);

        System.Windows.Clipboard.SetText("not a command");
        clipboard.ImportCommandIntoCategory(category);
        Assert.Equal(3, category.Commands.Count);
        Assert.Equal(new[] { NotificationType.Information, NotificationType.Information, NotificationType.Error }, log.Logs.Select(l => l.Type));
    }
}
