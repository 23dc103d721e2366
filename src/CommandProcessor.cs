/*
 * CommandProcessor takes a recognized phrase and decides whether it runs a command. It logs the
 * phrase, then checks the voice-command switch, an editor shortcut, process restrictions and the
 * keyword prefix. It then tries commands found by exact phrase before commands found by partial
 * phrase match, and runs the first candidate whose conditions pass. Run depends on the
 * collaborators that only Initialize assigns, so Initialize must be called first.
 * WordReplacementViewModel wraps a Rule for editing a word and its replacement, and hands row
 * navigation to callbacks owned by its creator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;
using Ixrelio.Secure;
using Jaldenex;
using Jaldenex.WPF.Controls;
using Newtonsoft.Json;

internal class CommandProcessor : ITaskRunner
{
    private SettingsManager settings;
    private BrowserTransport transport;
    private SessionStatisticsReporter statistics;
    private CommandDispatcher dispatcher;
    private CommandIndex commandIndex;
    private VoiceTextTyper textTyper;
    private ICommandRunner commandRunner;
    private ExecutionContext executionContext;
    private CommandRegistry commandRegistry;

    private readonly Stopwatch commandSearchTimer = new Stopwatch();

    /// <summary>
    /// One-shot flag that bypasses both the voice-command switch and the keyword prefix. Run resets
    /// it to false only after the restriction check passes.
    /// </summary>
    public bool SkipKeywordCheck;
    /// <summary>
    /// Holds the stopwatch reading taken at the start of this Run's search. The timer is never
    /// stopped, so this is the time since the previous search began: a search started at T and
    /// reached again at T+2500 ms gives 2500.
    /// </summary>
    public long LastElapsedMs;

    private string phrase;

    public string Phrase
    {
        get { return phrase; }
        set { phrase = value; }
    }

    private string previousPhrase;

    public string PreviousPhrase
    {
        get { return previousPhrase; }
        set { previousPhrase = value; }
    }

    private string PhraseStatus;

    public string Status
    {
        get { return PhraseStatus; }
        set { PhraseStatus = value; }
    }

    internal void Initialize(ICommandRunner runner, SettingsManager settingsManager,
        SessionStatisticsReporter statisticsReporter, BrowserTransport browserTransport,
        CommandDispatcher commandDispatcher, CommandIndex index, ExecutionContext context,
        VoiceTextTyper typer, CommandRegistry registry)
    {
        transport = browserTransport;
        dispatcher = commandDispatcher;
        statistics = statisticsReporter;
        commandIndex = index;
        settings = settingsManager;
        textTyper = typer;
        commandRunner = runner;
        executionContext = context;
        commandRegistry = registry;
    }

    public bool Run(PendingPhrase data, IntentRequest speechCallback, bool isTest = false,
        List<StaticVariable> scope = null)
    {
        Status = "OK";
        PreviousPhrase = Phrase;

        // The local result may lose its keyword prefix later, while Phrase keeps the full
        // recognized text.
        var result = Phrase = data.Text;

        data.CommandInfo.Log(
            settings.Recognition.RecognitionService.GetName() + " " +
            ResourceExtensions.GetResource("_UnderstoodCommand") + ": <" + result + ">.",
            NotificationType.Normal, LogLevel.Normal);

        // A VoiceCommand step sets SkipKeywordCheck and runs its phrase whatever the switch says.
        if (!SkipKeywordCheck && !settings.Speech.IsVoiceCommandsEnabled)
        {
            data.CommandInfo.Log("Voice commands are disabled in settings", NotificationType.Info, LogLevel.Normal);
            return false;
        }

        var editor = transport.Editor;
        // Editor mode needs both an open editor and the selected tab index to equal 1. It blocks
        // editor-modifying commands and stops unknown phrases from being registered.
        var editorActive = editor != null && AppBootstrap.SettingsRoot.Device.State.SelectedTab == 1;

        // If the editor can highlight the phrase, the request counts as executed and no command
        // search happens.
        if (editorActive && editor.TryFocusPhrase(result))
        {
            data.CommandInfo.Log(ResourceExtensions.GetResource("_PhraseHighlightedInEditor"),
                NotificationType.Message, LogLevel.Normal);
            data.CommandInfo.SetCommandStatus(CommandStatus.CommandExecuted);

            return true;
        }

        try
        {
            if (IsRestricted())
            {
                data.CommandInfo.Log(
                    ResourceExtensions.GetResource("_ExecutionRestricted") + ": " +
                    ActiveProcessInfo.MatchedRestriction, NotificationType.Error, LogLevel.Normal);
                data.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);

                return false;
            }

            // When the flag is set, the phrase is used as is and the flag is consumed. Otherwise a
            // missing keyword ends the run with a failed-conditions status.
            if (SkipKeywordCheck)
            {
                SkipKeywordCheck = false;
            }
            else if (!TryStripKeyword(ref result, data.CommandInfo))
            {
                data.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);

                return false;
            }

            ActiveProcessInfo.Refresh();
            ElementLocator.ClearLastFoundPoint();

            LastElapsedMs = commandSearchTimer.ElapsedMilliseconds;

            commandSearchTimer.Reset();

            commandSearchTimer.Start();

            // Exact lookup uses the lowercased phrase. Partial matching further down gets the
            // original casing.
            var commands = commandIndex.GetCommandsByPhrase(result.ToLower());

            if (commands != null)
            {
                // Candidates with more condition actions are tried first, so a guarded command
                // wins over an unguarded one for the same phrase. For example, a command with 2
                // conditions is tried before one with 0, and the second runs only if the first's
                // conditions fail or its execution returns false.
                foreach (var cmd in commands.Where(x => x.IsEnabled)
                    .OrderByDescending(x => x.Actions.Count(y => ActionDefinitions.IsConditionAction(y.Type))))
                {
                    executionContext.CurrentCommand = cmd;

                    var actions = cmd.Actions.ToArray();

                    // Scope is cleared for each candidate so variables from a rejected candidate
                    // do not carry into the next one.
                    data.CommandInfo.Scope.Clear();

                    if (scope != null)
                    {
                        data.CommandInfo.Scope.AddRange(scope);
                    }

                    if (editorActive)
                    {
                        // A single editor-modifying action aborts the whole Run, not just this
                        // candidate.
                        if (actions.Any(x => x.Type == ActionType.ModifyTextEditor))
                        {
                            var m = ResourceExtensions.GetResource("_ExecutionRestricted") + ": " +
                                    CommandExtensions.JoinParameters(actions);
                            data.CommandInfo.Log(m, NotificationType.Error, LogLevel.Normal);
                            data.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);

                            return false;
                        }
                    }

                    if (commandRunner.CheckConditions(actions, data.CommandInfo))
                    {
                        // A candidate that passes conditions but fails execution lets the loop go
                        // on to the next candidate.
                        if (GetSpecifiedCommand(actions, speechCallback, isTest, data.CommandInfo)) return true;
                    }
                }
            }

            // Ranking prefers matches with more parts, then more total part characters, then more
            // condition actions. A match with parts "open" and "mail" (2 parts) beats one with
            // "open" (1 part), and between two 2-part matches the longer text wins. Distinct drops
            // repeated match entries.
            foreach (var cmd in commandIndex.GetPhraseMatches(result).Where(x => x.Command.IsEnabled)
                .Distinct()
                .OrderByDescending(x => x.Parts.Length)
                .ThenByDescending(x => x.Parts.Sum(s => s.Length))
                .ThenByDescending(x => x.Command.Actions.Count(z => ActionDefinitions.IsConditionAction(z.Type))))
            {
                executionContext.CurrentCommand = cmd.Command;

                var actions = cmd.Command.Actions.ToArray();

                data.CommandInfo.Scope.Clear();

                // Variables extracted from the phrase go in before the caller's scope entries.
                data.CommandInfo.Scope.AddRange(cmd.GetStaticVariables(result));

                if (scope != null)
                {
                    data.CommandInfo.Scope.AddRange(scope);
                }

                if (editorActive)
                {
                    if (actions.Any(x => x.Type == ActionType.ModifyTextEditor))
                    {
                        var m = ResourceExtensions.GetResource("_ExecutionRestricted") + ": " +
                                CommandExtensions.JoinParameters(actions);
                        data.CommandInfo.Log(m, NotificationType.Error, LogLevel.Normal);

                        return false;
                    }
                }

                if (commandRunner.CheckConditions(actions, data.CommandInfo))
                {
                    if (GetSpecifiedCommand(actions, speechCallback, isTest, data.CommandInfo)) return true;
                }
            }

            // Reached only when no candidate from either lookup executed.
            data.CommandInfo.SetCommandStatus(CommandStatus.NoCommandsFound);
        }
        catch (Exception ex)
        {
            // Exceptions are logged instead of thrown, and control falls through to unknown-phrase
            // registration.
            data.CommandInfo.Log(ex, LogLevel.Normal);
        }

        // Returns from inside the loops skip this, so only phrases that end with no match or an
        // exception are registered.
        if (!editorActive)
        {
            commandRegistry.RegisterUnknownPhrase(result);
        }

        return false;
    }

    /// <summary>
    /// The restriction list is split on '/', and any entry that matches the active process blocks
    /// execution. For example, "a/b" is restricted when either "a" or "b" matches.
    /// </summary>
    public bool IsRestricted()
    {
        if (settings.User.IsVoiceCommandsRestrictionsEnabled)
        {
            return settings.User.VoiceCommandsRestrictions.Split("/").Any(ActiveProcessInfo.MatchesRestriction);
        }

        return false;
    }

    /// <summary>
    /// Strips the first configured keyword that prefixes the phrase. Example: with starter
    /// "computer/hey", "Hey open mail" becomes "open mail". The keyword must be followed by a
    /// space, so a bare "computer" fails. In other modes, or when the starter is empty, the phrase
    /// is accepted unchanged.
    /// </summary>
    public bool TryStripKeyword(ref string result, RecordingSession session)
    {
        var mode = settings.Speech.VoiceCommandMode;
        var starter = settings.Speech.CommandStarter;

        if (mode == (int)VoiceCommandMode.UseKeyword && starter.NotVoid())
        {
            var keywords = starter.Split("/");

            foreach (var keyword in keywords)
            {
                if (result.StartsWith(keyword + " ", StringComparison.OrdinalIgnoreCase))
                {
                    // Drops the keyword plus its following space, so the remainder starts at the
                    // command words.
                    result = result.Substring(keyword.Length + 1);
                    return true;
                }
            }

            session.Log(
                ResourceExtensions.GetResource("_PhraseNotStartedWithKeyword") + " " + settings.Speech.CommandStarter,
                NotificationType.Error, LogLevel.Normal);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs the chosen actions and reports the outcome. The callback is set to Normal before
    /// execution and reset to None on failure, both on the UI thread. The statistics counter
    /// increases before the outcome is known, so failed runs are counted too.
    /// </summary>
    private bool GetSpecifiedCommand(CommandAction[] actions, IntentRequest speechCallback, bool isTest,
        RecordingSession session)
    {
        session.SetCommandStatus(CommandStatus.ExecutingCommand);
        session.Log(ResourceExtensions.GetResource("_CommandDone") + ": " + CommandExtensions.JoinParameters(actions),
            NotificationType.Message, LogLevel.Normal);

        if (speechCallback != null)
        {
            AppEnvironment.RunOnUiThread(() => speechCallback.Type = NotificationType.Normal,
                DispatcherPriority.Normal);
        }

        statistics.IncrementVoiceCommands();

        // Marks the typer as a continuation before execution begins.
        textTyper.IsContinuation = true;

        // Test mode routes the same actions to TestCommands instead of executing them.
        var executed = !isTest
            ? commandRunner.ExecuteCommands(actions, session)
            : commandRunner.TestCommands(actions, session);

        if (!executed && speechCallback != null)
        {
            AppEnvironment.RunOnUiThread(() => speechCallback.Type = NotificationType.None,
                DispatcherPriority.Normal);
        }

        return executed;
    }
}

/// <summary>
/// With opt-in serialization, only members marked for JSON are written.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class WordReplacementViewModel : ModelViewModelBase<Rule>
{
    private readonly ICommand removeCommand;
    private readonly ICommand selectValueCommand;
    private readonly ICommand selectKeyCommand;
    private readonly ICommand selectPrevKeyCommand;
    private readonly ICommand selectPrevValueCommand;
    private readonly ICommand selectNextKeyCommand;
    private readonly ICommand selectNextValueCommand;
    private readonly ICommand selectLastKeyCommand;

    public string Replacement
    {
        get => Model.Replacement;
        set
        {
            if (Model.Replacement == value)
                return;

            Model.Replacement = value;
            // IsRemoveVisible depends on Replacement, so it is raised together with Replacement.
            RaisePropertyChanged(nameof(Replacement), nameof(IsRemoveVisible));
        }
    }

    public string Word
    {
        get => Model.Word;
        set
        {
            if (Model.Word == value)
                return;

            Model.Word = value;
            // Word feeds both IsValid and IsRemoveVisible, so both are raised with it.
            RaisePropertyChanged(nameof(Word), nameof(IsValid),
                nameof(IsRemoveVisible));
        }
    }

    public ICommand RemoveCommand => removeCommand;

    public ICommand SelectValueCommand => selectValueCommand;

    public ICommand SelectKeyCommand => selectKeyCommand;

    public ICommand SelectPrevKeyCommand => selectPrevKeyCommand;

    public ICommand SelectPrevValueCommand => selectPrevValueCommand;

    public ICommand SelectNextKeyCommand => selectNextKeyCommand;

    public ICommand SelectNextValueCommand => selectNextValueCommand;

    public ICommand SelectLastKeyCommand => selectLastKeyCommand;

    /// <summary>
    /// Each navigation callback receives this view model, so the owner can locate the row and move
    /// focus to its neighbour. The select key and select value commands only set local focus.
    /// </summary>
    public WordReplacementViewModel(Rule rule, Action<WordReplacementViewModel> removeAction,
        Action<WordReplacementViewModel> selectPrevKeyAction, Action<WordReplacementViewModel> selectPrevValueAction,
        Action<WordReplacementViewModel> selectNextKeyAction, Action<WordReplacementViewModel> selectNextValueAction,
        Action<WordReplacementViewModel> selectLastKeyCommand)
        : base(rule)
    {
        removeCommand = new RelayCommand(() => removeAction(this));
        selectPrevKeyCommand = new RelayCommand(() => selectPrevKeyAction(this));
        selectPrevValueCommand = new RelayCommand(() => selectPrevValueAction(this));
        selectNextKeyCommand = new RelayCommand(() => selectNextKeyAction(this));
        selectNextValueCommand = new RelayCommand(() => selectNextValueAction(this));
        this.selectLastKeyCommand = new RelayCommand(() => selectLastKeyCommand(this));
        selectValueCommand = new RelayCommand(() => IsReplacementFocused = FocusType.Focused);
        selectKeyCommand = new RelayCommand(() => IsWordFocused = FocusType.Focused);
    }

    private FocusType isWordFocused;

    public FocusType IsWordFocused
    {
        get => isWordFocused;
        set
        {
            // The value first drops to Blurred and a change is raised, so a bound view sees a
            // transition even when Focused is assigned again while already Focused.
            isWordFocused = FocusType.Blurred;

            RaisePropertyChanged(nameof(IsWordFocused));

            isWordFocused = value;

            RaisePropertyChanged(nameof(IsWordFocused));
        }
    }

    private FocusType isReplacementFocused;

    public FocusType IsReplacementFocused
    {
        get => isReplacementFocused;
        set
        {
            // Same Blurred-then-value sequence as IsWordFocused, so repeated focus requests on the
            // replacement field still reach the view.
            isReplacementFocused = FocusType.Blurred;

            RaisePropertyChanged(nameof(IsReplacementFocused));

            isReplacementFocused = value;

            RaisePropertyChanged(nameof(IsReplacementFocused));
        }
    }

    /// <summary>
    /// A rule is valid once it has a word, whatever its replacement is.
    /// </summary>
    public bool IsValid => Word.NotVoid();
    /// <summary>
    /// The remove button shows as soon as either field has text.
    /// </summary>
    public bool IsRemoveVisible => Word.NotVoid() || Replacement.NotVoid();
}
