/*
 * Takes a recognized phrase, enforces the optional keyword prefix, and runs the first matching
 * command whose actions are accepted and executed. It makes two passes: commands returned by pfA
 * for the lower-cased phrase, then candidates from PfA ranked by how they match. Before each
 * attempt the command is placed in commandContext.ZK and its arguments in zK. Cc must run before
 * sK, because every collaborator is null until then. Phrases that produce no executed command go
 * to the unrecognized handler, except while the editor tab is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Threading;
using mz;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;

class akA : RK
{
    #region Поля

    /// <summary>
    /// Настройки программы
    /// </summary>
    teA settings;

    /// <summary>
    /// модель данных приложения
    /// </summary>
    w1 appModel;

    KQ commandBuffer;
    yh recognitionState;
    tx notifier;
    OfA commandFinder;
    aee activity;
    mm executor;
    uK commandContext;
    wM unrecognizedHandler;

    /// <summary>
    /// Флаг пропуска проверки ключевого слова для следующей команды
    /// </summary>
    public bool BkA;

    #endregion

    #region Свойства распознавания команд

    /// <summary>
    /// Последняя распознанная фраза
    /// </summary>
    private string lastPhrase;

    /// <summary>
    /// Последняя распознанная фраза
    /// </summary>
    public string Phrase
    {
        get { return lastPhrase; }
        private set { lastPhrase = value; }
    }

    #endregion

    #region Инициализация страницы

    /// <summary>
    /// Инициализация ссылок на основные группы данных и методов
    /// </summary>
    internal void Cc(mm b, teA c, KQ d, w1 f, yh k, OfA l, uK m, tx n, aee o, wM p)
    {
        appModel = f;
        recognitionState = k;
        commandBuffer = d;
        notifier = n;
        commandFinder = l;
        settings = c;
        activity = o;
        executor = b;
        commandContext = m;
        unrecognizedHandler = p;
    }

    #endregion

    #region Распознавание

    /// <summary>
    /// Определение команды для исполнения
    /// </summary>
    public bool sK(string b, OE c, bool d = false)
    {
        // Stored before any check, so Phrase also holds phrases that are later rejected.
        Phrase = b;
        notifier.vx(settings.Recognition.RecognitionService.GetName() + " " + abb.bah("_UnderstoodCommand") + ": <" + b + ">.",
             NotificationType.Information);

        // Editor mode means an editor exists and tab index 1 is selected; the editor then gets the
        // phrase first, and if daA returns true the phrase is consumed without the keyword check.
        bool editorActive = appModel.Editor != null && Cz.JZ.Device.State.SelectedTab == 1;

        if (editorActive && appModel.Editor.daA(b))
            return true;

        try
        {
            // BkA is one-shot: when set, this phrase skips the keyword check and the flag is
            // cleared. Otherwise BCA may strip the keyword from b, so every later lookup sees the
            // stripped phrase.
            if (BkA)
                BkA = false;
            else if (!BCA(ref b))
                return false;

            xhA.ZhA();

            Mm.qm();

            // Анализируем кандидатов
            var commands = commandFinder.pfA(b.ToLower());

            // Enabled commands only, ordered by how many of their actions n5.t5 accepts, highest
            // first; stays null when pfA returns null.
            var primaryCommands = commands?.Where(command => command.IsEnabled).OrderByDescending(command => command.Actions.Count(action => n5.t5(action.Type)));

            // Cleared so the first pass never runs with arguments left over from an earlier
            // phrase.
            commandContext.zK.Clear();

            if (primaryCommands != null)
            {
                foreach (IxrelioCommand primaryCommand in primaryCommands)
                {
                    commandContext.ZK = primaryCommand;
                    CommandAction[] actions = primaryCommand.Actions.ToArray();

                    if (editorActive)
                    {
                        // In editor mode, one Xml action ends the whole recognition with an error
                        // rather than moving on to the next command, and the unrecognized handler
                        // is not called.
                        if (actions.Any(action => action.Type == ActionType.Xml))
                        {
                            var message = abb.bah("_ExecutionRestricted") + ": " + a4.A4(actions);
                            notifier.vx(message, NotificationType.Error);
                            return false;
                        }
                    }

                    // If Jm rejects the actions or execution returns false, the loop tries the
                    // next command.
                    if (executor.Jm(actions) && ExecuteActions(actions, c, d))
                        return true;
                }
            }

            // Uses the original-case phrase. Order: more HDA parts first, then greater total part
            // length, then more actions accepted by n5.t5.
            var candidates = commandFinder.PfA(b)
                .Where(candidate => candidate.Command.IsEnabled)
                .Distinct()
                .OrderByDescending(candidate => candidate.HDA.Length)
                .ThenByDescending(candidate => candidate.HDA.Sum(part => part.Length))
                .ThenByDescending(candidate => candidate.Command.Actions.Count(action => n5.t5(action.Type)));

            // берём первый же подошедший вариант команды
            // и выполняем его
            foreach (DDA candidate in candidates)
            {
                commandContext.ZK = candidate.Command;
                CommandAction[] actions = candidate.Command.Actions.ToArray();
                // Refilled for each candidate from Gj(b), so every attempt sees only its own
                // arguments.
                commandContext.zK.Clear();
                commandContext.zK.AddRange(candidate.Gj(b));

                if (editorActive)
                {
                    if (actions.Any(action => action.Type == ActionType.Xml))
                    {
                        var message = abb.bah("_ExecutionRestricted") + ": " + a4.A4(actions);
                        notifier.vx(message, NotificationType.Error);
                        return false;
                    }
                }

                if (executor.Jm(actions) && ExecuteActions(actions, c, d))
                    return true;
            }
        }
        catch (Exception ex)
        {
            // Errors are reported, then control falls through to the unrecognized-phrase path.
            notifier.vx(ex);
        }

        if (!editorActive)
            unrecognizedHandler.xM(b);

        return false;
    }

    public bool BCA(ref string b)
    {
        // A keyword is required only in UseKeyword mode with a non-empty CommandStarter; otherwise
        // the phrase passes unchanged.
        if (settings.Speech.VoiceCommandMode != VoiceCommandMode.UseKeyword || settings.Speech.CommandStarter.IsVoid())
            return true;

        // Several keywords may be separated by "/". With "assistant/computer" and the phrase
        // "Computer open mail", the second matches ignoring case and b becomes "open mail". A
        // phrase that is only the keyword fails, because a trailing space is required.
        foreach (string starter in settings.Speech.CommandStarter.Split("/"))
        {
            if (b.StartsWith(starter + " ", StringComparison.OrdinalIgnoreCase))
            {
                b = b.Substring(starter.Length + 1);
                return true;
            }
        }

        notifier.vx(abb.bah("_CommandNotStartsWithKeyword") + " " + settings.Speech.CommandStarter, NotificationType.Error);
        return false;
    }

    /// <summary>
    /// Выполнение действий команды
    /// </summary>
    private bool ExecuteActions(CommandAction[] actions, OE notification, bool useAlternativeExecution)
    {
        // The success message is posted before execution, so it appears even when execution then
        // fails.
        notifier.vx(abb.bah("_CommandDone") + ": " + a4.A4(actions), NotificationType.Success);

        // маркер предупреждения является временным и должен обнуляться тогда, когда команда была выполнена
        if (notification != null)
            ApplicationEnvironment.DKA(() => { notification.Type = NotificationType.Information; }, DispatcherPriority.Normal);

        recognitionState.kG();
        commandBuffer.lQ();
        activity.FCA = true;

        // The flag passed as d to sK chooses km instead of RL.
        bool result = useAlternativeExecution ? executor.km(actions) : executor.RL(actions);

        // On failure the notification goes back to Normal, undoing the Information marker set
        // above.
        if (!result && notification != null)
        {
            ApplicationEnvironment.DKA(() => { notification.Type = NotificationType.Normal; }, DispatcherPriority.Normal);
        }

        return result;
    }

    #endregion
}
