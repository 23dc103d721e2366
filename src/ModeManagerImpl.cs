using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Secure;
using Jaldenex;

/// <summary>
/// Runs the steps of a command. Condition steps (if process, if website, if variable), Loop, While
/// and the random block open a block that EndConditionBlock closes; ElseCondition splits a
/// condition's block. Break leaves the innermost loop, or the command when no loop is open.
/// Parameters get their variables through the execution context before a step runs.
/// </summary>
internal class ModeManagerImpl : ICommandRunner
{
    private static readonly Random random = new Random();

    private IntentRouter router;
    private ExecutionContext context;
    private ReminderService reminders;

    /// <summary>
    /// What a run of steps asks its caller to do next.
    /// </summary>
    private enum Flow
    {
        Next,
        Break,
        End,
        Fail
    }

    private struct Block
    {
        public int Else;
        public int End;
    }

    public void Initialize(IntentRouter intentRouter, ExecutionContext executionContext, ReminderService reminderService)
    {
        router = intentRouter;
        context = executionContext;
        reminders = reminderService;
    }

    /// <summary>
    /// Runs the steps in the background; the caller does not wait for them.
    /// </summary>
    public bool RegisterCommands(CommandAction[] actions, RecordingSession session)
    {
        Task.Run(() => ExecuteCommands(actions, session));
        return true;
    }

    /// <summary>
    /// Runs the steps with the spoken replies going back to the caller (CommandProcessor.Status)
    /// instead of the speakers.
    /// </summary>
    public bool RegisterReplyCommands(CommandAction[] actions, RecordingSession session)
    {
        session.WaitsResponseFromAlice = true;
        return ExecuteCommands(actions, session);
    }

    /// <summary>
    /// False when a step fails or throws; the steps before it have run.
    /// </summary>
    public bool ExecuteCommands(CommandAction[] actions, RecordingSession session)
    {
        ActiveCommands.Enter();
        try
        {
            if (actions.Any(a => ActionDefinitions.IsWebPageAction(a.Type)))
                router.Statistics.IncrementWebsiteCommands();

            var scope = session.Scope.ToList();
            if (Run(actions, 0, actions.Length, FindBlocks(actions), scope, session) == Flow.Fail)
                return false;

            session.SetCommandStatus(CommandStatus.CommandExecuted);
            return true;
        }
        catch (Exception ex)
        {
            session.Log(ex, LogLevel.Normal);
            return false;
        }
        finally
        {
            ActiveCommands.Leave();
        }
    }

    /// <summary>
    /// Checks the condition steps the command starts with. A condition whose block has an Else
    /// branch handles both outcomes itself, so checking stops there.
    /// </summary>
    public bool CheckConditions(CommandAction[] actions, RecordingSession session)
    {
        var blocks = FindBlocks(actions);
        var scope = session.Scope.ToList();

        for (int i = 0; i < actions.Length && IsCondition(actions[i].Type); i++)
        {
            if (blocks[i].Else >= 0)
                return true;

            if (!Check(actions[i], scope))
            {
                session.Log(ResourceExtensions.GetResource("_ExecutionRestricted") + ": " + actions[i].ToDisplayText(), NotificationType.Warning, LogLevel.Normal);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Logs the steps as they would run, without running them; false when a block is left open.
    /// </summary>
    public bool TestCommands(CommandAction[] actions, RecordingSession session)
    {
        double margin = 0;
        foreach (var action in actions)
        {
            double indent = action.Type.AdjustIndent(ref margin);
            session.Log(new string(' ', (int)(indent / ActionDefinitions.IndentWidth) * 2) + action.ToDisplayText(), NotificationType.Trace, LogLevel.Normal);
        }

        return margin == 0;
    }

    private static bool IsBlockStart(ActionType type)
    {
        return ActionDefinitions.IsConditionAction(type) && type != ActionType.ElseCondition && type != ActionType.EndConditionBlock && type != ActionType.Break;
    }

    private static bool IsCondition(ActionType type)
    {
        return IsBlockStart(type) && type != ActionType.Loop && type != ActionType.While && type != ActionType.RandomActionBlock;
    }

    /// <summary>
    /// The Else and End positions of every block start; a block left open runs to the end of the
    /// command, and an Else or End with no open block is skipped.
    /// </summary>
    private static Dictionary<int, Block> FindBlocks(CommandAction[] actions)
    {
        var blocks = new Dictionary<int, Block>();
        var open = new Stack<int>();

        for (int i = 0; i < actions.Length; i++)
        {
            var type = actions[i].Type;
            if (IsBlockStart(type))
            {
                blocks[i] = new Block { Else = -1, End = actions.Length };
                open.Push(i);
            }
            else if (type == ActionType.ElseCondition && open.Count > 0 && blocks[open.Peek()].Else < 0 && IsCondition(actions[open.Peek()].Type))
            {
                blocks[open.Peek()] = new Block { Else = i, End = actions.Length };
            }
            else if (type == ActionType.EndConditionBlock && open.Count > 0)
            {
                int start = open.Pop();
                blocks[start] = new Block { Else = blocks[start].Else, End = i };
            }
        }

        return blocks;
    }

    private Flow Run(CommandAction[] actions, int from, int to, Dictionary<int, Block> blocks, List<StaticVariable> scope, RecordingSession session)
    {
        for (int i = from; i < to; i++)
        {
            var action = actions[i];

            if (blocks.TryGetValue(i, out var block))
            {
                var flow = RunBlock(actions, i, block, blocks, scope, session);
                if (flow != Flow.Next)
                    return flow;

                i = block.End;
                continue;
            }

            switch (action.Type)
            {
                case ActionType.Break:
                    return Flow.Break;
                case ActionType.ElseCondition:
                case ActionType.EndConditionBlock:
                case ActionType.Comment:
                    continue;
                case ActionType.ScheduleEvent:
                    // The steps after this one are not run now: they become the scheduled event.
                    reminders.Add(new ScheduleParser(context.Execute(action, scope).Parameters, actions.Skip(i + 1).ToList()));
                    return Flow.End;
            }

            if (!Perform(action, context.Execute(action, scope).Parameters, scope, session))
            {
                session.Log(ResourceExtensions.GetResource("_ExecutionRestricted") + ": " + action.ToDisplayText(), NotificationType.Error, LogLevel.Normal);
                return Flow.Fail;
            }
        }

        return Flow.Next;
    }

    private Flow RunBlock(CommandAction[] actions, int start, Block block, Dictionary<int, Block> blocks, List<StaticVariable> scope, RecordingSession session)
    {
        var action = actions[start];
        Flow flow;

        switch (action.Type)
        {
            case ActionType.Loop:
                for (int n = context.Execute(action, scope).Parameters.GetIntParameter(0); n > 0; n--)
                {
                    flow = Run(actions, start + 1, block.End, blocks, scope, session);
                    if (flow == Flow.Break)
                        break;
                    if (flow != Flow.Next)
                        return flow;
                }
                return Flow.Next;

            case ActionType.While:
                while (context.TryRun(action.Parameters, scope))
                {
                    flow = Run(actions, start + 1, block.End, blocks, scope, session);
                    if (flow == Flow.Break)
                        break;
                    if (flow != Flow.Next)
                        return flow;
                }
                return Flow.Next;

            case ActionType.RandomActionBlock:
                // One step (or one nested block) of the block is picked.
                var items = new List<int>();
                for (int i = start + 1; i < block.End; i++)
                {
                    items.Add(i);
                    if (blocks.TryGetValue(i, out var inner))
                        i = inner.End;
                }
                if (items.Count == 0)
                    return Flow.Next;
                int item = items[random.Next(items.Count)];
                int itemEnd = blocks.TryGetValue(item, out var itemBlock) ? Math.Min(itemBlock.End + 1, block.End) : item + 1;
                return Run(actions, item, itemEnd, blocks, scope, session);

            default:
                if (Check(action, scope))
                    return Run(actions, start + 1, block.Else >= 0 ? block.Else : block.End, blocks, scope, session);
                return block.Else >= 0 ? Run(actions, block.Else + 1, block.End, blocks, scope, session) : Flow.Next;
        }
    }

    private bool Check(CommandAction action, List<StaticVariable> scope)
    {
        var p = context.Execute(action, scope).Parameters;

        switch (action.Type)
        {
            case ActionType.ProcessActive:
                ActiveProcessInfo.Refresh();
                return p[0].Split("/").Any(ActiveProcessInfo.CheckIfTargetWindowIsActive);
            case ActionType.ProcessOpen:
                return p[0].Split("/").Any(name => FindProcesses(name).Length > 0);
            case ActionType.WebsiteOpen:
                return router.Browser.CurrentUrl?.IndexOf(p[0], StringComparison.OrdinalIgnoreCase) >= 0;
            case ActionType.WebsiteNavValue:
                var found = router.Browser.FindElementInView(p[0], 500);
                return !string.IsNullOrWhiteSpace(found) && !found.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase);
            case ActionType.VariableCondition:
                return context.TryRun(action.Parameters, scope);
            default:
                return true;
        }
    }

    /// <summary>
    /// Runs one step. Names of variables to set are read from the saved parameters, the other
    /// values from the formatted ones (p).
    /// </summary>
    private bool Perform(CommandAction action, string[] p, List<StaticVariable> scope, RecordingSession session)
    {
        var saved = action.Parameters;

        switch (action.Type)
        {
            case ActionType.Open:
                Start(p[0], p.GetParameterOrNull(1));
                return true;

            case ActionType.CloseProcess:
                foreach (var process in FindProcesses(p[0]))
                {
                    if ((CloseAppBehaviour)p.GetIntParameter(1) == CloseAppBehaviour.Kill)
                        process.Kill();
                    else
                        process.CloseMainWindow();
                }
                return true;

            case ActionType.Keyboard:
                InputSimulator.SendKeys(p[0], (ButtonAction)p.GetIntParameter(1));
                return true;

            case ActionType.Button:
                PressMouseButton((ButtonAction)p.GetIntParameter(1), p.GetIntParameter(0));
                return true;

            case ActionType.MouseScroll:
                InputSimulator.ScrollMouse(p.GetIntParameter(1), (MouseScrollType)p.GetIntParameter(0));
                return true;

            case ActionType.MouseMove:
                var moveType = (MouseMoveType)p.GetIntParameter(2);
                if (moveType == MouseMoveType.Path)
                {
                    foreach (var point in (p.GetParameterOrNull(3) ?? "").ParseRanges())
                    {
                        InputSimulator.MoveMouse(point.X, point.Y, MouseMoveType.Absolute, MouseMoveTranslation.None);
                        Thread.Sleep(10);
                    }
                }
                else
                {
                    InputSimulator.MoveMouse(p.GetIntParameter(0), p.GetIntParameter(1), moveType, (MouseMoveTranslation)p.GetIntParameter(3));
                }
                return true;

            case ActionType.WebpageMouseMoveOn:
                if (!ElementLocator.WaitForElement(p[0], p[1]))
                    return false;
                ElementLocator.MoveMouseToLastFoundPoint();
                return true;

            case ActionType.TextInput:
                if ((TextPasteMode)p.GetIntParameter(1) == TextPasteMode.Type)
                {
                    InputSimulator.InputText(p[0]);
                }
                else
                {
                    ClipboardAccess.SetText(p[0]);
                    InputSimulator.SendKeys("Ctrl+V", ButtonAction.Press);
                }
                return true;

            case ActionType.Say:
                Say(p[0], !bool.FalseString.Equals(p.GetParameterOrNull(1), StringComparison.OrdinalIgnoreCase), session);
                return true;

            case ActionType.Play:
                router.Speech.SpeakText(p[0]);
                if (!bool.FalseString.Equals(p.GetParameterOrNull(1), StringComparison.OrdinalIgnoreCase))
                    WaitForSpeechEnd();
                return true;

            case ActionType.Pause:
                switch ((PauseType)p.GetIntParameter(1))
                {
                    case PauseType.Milliseconds:
                        Thread.Sleep(Math.Max(p.GetIntParameter(0), 0));
                        return true;
                    case PauseType.UntilSpeechEnd:
                        WaitForSpeechEnd();
                        return true;
                    case PauseType.UntilKeyPress:
                        InputSimulator.WaitForKeyPress();
                        return true;
                }
                break;

            case ActionType.ProcessSwitch:
                return SwitchWindow(WindowsHelper.RemoveExtension(p[0].Trim()), (ShowWindowCommandType)p.GetIntParameter(1));

            case ActionType.OpenWebsite:
                if (!router.Browser.OpenUrl(p[0]))
                    Start(p[0], null);
                return true;

            case ActionType.JavaScript:
                router.Browser.RunScript(p[0]);
                return true;

            case ActionType.WebpageFocus:
                router.Browser.Focus(p[0]);
                return true;

            case ActionType.WebpageMouseLeft:
                router.Browser.Click(p[0]);
                return true;

            case ActionType.WebpageNavigationMouseLeftClick:
                router.Browser.NavClick(p[0]);
                return true;

            case ActionType.WebpageNavigate:
                router.Browser.Navigate(p[0], (WebPageNavigateAction)p.GetIntParameter(1), p.GetParameterOrNull(2));
                return true;

            case ActionType.PopupOpen:
                router.Browser.OpenPopup(p[0], p[1]);
                return true;

            case ActionType.WebpageGetText:
                context.Run(saved.GetParameterOrNull(1), router.Browser.GetText(p[0]), scope);
                return true;

            case ActionType.UrlSelectorText:
                context.Run(saved.GetParameterOrNull(3), router.Browser.GetTextByUrl(((HttpWebRequestMethod)p.GetIntParameter(0)).ToString(), p[1], p[2]), scope);
                return true;

            case ActionType.HttpWebRequest:
                using (var response = Jaldenex.WPF.WebRequestEx.Create(p[1], ((HttpWebRequestMethod)p.GetIntParameter(0)).ToString(), 10000).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    if (saved.HasParameter(2))
                        context.Run(saved[2], reader.ReadToEnd(), scope);
                return true;

            case ActionType.VariableSsign:
                context.Run(saved, scope);
                return true;

            case ActionType.BatchScriptExecute:
                context.RunScript(saved[0], null, scope);
                return true;

            case ActionType.WaitNextPhrase:
                var next = router.Phrases.LoadAsync();
                int timeout = p.GetIntParameter(1);
                if (timeout > 0 ? !next.Wait(timeout) : !next.Wait(Timeout.Infinite))
                {
                    router.Phrases.Reset();
                    return false;
                }
                session.Log(ResourceExtensions.GetResource("_ActionType_WaitNextPhrase") + ": " + next.Result.Text, NotificationType.Info, LogLevel.Normal);
                context.Run(saved.GetParameterOrNull(0), next.Result.Text, scope);
                return true;

            case ActionType.Notify:
                var type = (NotificationType)Enum.GetValues(typeof(NotificationType)).GetValue(p.GetIntParameter(0));
                double.TryParse(p.GetParameterOrNull(2), out double seconds);
                router.Notifier.Notify(p[1], type, seconds > 0 ? seconds : 3d, null, false);
                return true;

            case ActionType.TogglePackActivity:
                var state = (StateSwitchingAction)p.GetIntParameter(1);
                foreach (var pack in router.Settings.Data.Packs.Where(k => !p.HasParameter(0) || p[0].Split("/").Any(name => name.Trim().Equals(k.Name, StringComparison.OrdinalIgnoreCase))).ToArray())
                    SetPackEnabled(pack, state == StateSwitchingAction.Toggle ? !pack.IsEnabled : state == StateSwitchingAction.Enable);
                return true;

            case ActionType.VoiceCommand:
                // The phrase runs as if it were spoken, without the keyword it would need then.
                router.Commands.SkipKeywordCheck = true;
                return router.Commands.Run(new PendingPhrase(p[0], true, session), null, false, scope);

            case ActionType.JetAim:
                ShowJetAim();
                return true;
        }

        session.Log(action.ToDisplayText() + ": " + ResourceExtensions.GetResource("_ExecutionRestricted"), NotificationType.Warning, LogLevel.Extended);
        return true;
    }

    /// <summary>
    /// A command waiting for a reply hands the text back instead of speaking it; otherwise the
    /// text is spoken, waiting for the end of playback when asked.
    /// </summary>
    private void Say(string text, bool wait, RecordingSession session)
    {
        if (session.WaitsResponseFromAlice)
        {
            router.Commands.Status = text;
            return;
        }

        var speech = router.Speech.SynthesizeAndPlayAsync(text);
        if (wait)
        {
            // The task ends once playback has started; the player is then active until the end.
            speech.Wait();
            WaitForSpeechEnd();
        }
    }

    // The steps that need WPF types are kept in their own methods, so running the other steps
    // does not load the WPF assemblies.
    private static void PressMouseButton(ButtonAction action, int button)
    {
        InputSimulator.SendMouseButton(action, (MouseButton)button);
    }

    /// <summary>
    /// Packs are bound to the packs list, so they are switched on the UI thread.
    /// </summary>
    private static void SetPackEnabled(Pack pack, bool enabled)
    {
        AppEnvironment.RunOnUiThread(() => pack.IsEnabled = enabled);
    }

    /// <summary>The grid takes the spoken cell numbers through the phrase matcher while it is open.</summary>
    private void ShowJetAim()
    {
        AppEnvironment.RunOnUiThread(() =>
        {
            var dialog = new JetAimDialog();
            dialog.BindInputSource(router.Matcher, null);
            dialog.ShowDialog();
        });
    }

    private void WaitForSpeechEnd()
    {
        while (router.Speech.HasActiveSpeech)
            Thread.Sleep(100);
    }

    private static Process[] FindProcesses(string name)
    {
        return Process.GetProcessesByName(WindowsHelper.RemoveExtension((name ?? "").Trim()));
    }

    private static void Start(string file, string arguments)
    {
        Process.Start(new ProcessStartInfo(file, arguments ?? "") { UseShellExecute = true });
    }

    /// <summary>
    /// Shows, hides, minimizes or maximizes the main window of the process (name without ".exe").
    /// </summary>
    private static bool SwitchWindow(string target, ShowWindowCommandType command)
    {
        switch (command)
        {
            case ShowWindowCommandType.Hide:
                return WindowsManager.TryHideWindow(target);
            case ShowWindowCommandType.Minimize:
                return WindowsManager.TryMinimizeWindow(target);
            case ShowWindowCommandType.Maximize:
                return WindowsManager.TryMaximizeWindow(target);
            default:
                return WindowsManager.TryShowWindow(target);
        }
    }
}
