using System;
using System.Linq;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;

/// <summary>
/// Keeps the scheduled commands (reminders) of the data settings. A command's ScheduleEvent step
/// hands the steps after it over as an event; the event is saved with the data and its steps are
/// run through the command runner when it is due.
/// </summary>
internal class ReminderService
{
    private ICommandRunner commandRunner;
    private ScriptDocument document;
    private Logger logger;

    public void Initialize(ICommandRunner runner, ScriptDocument data, Logger log)
    {
        commandRunner = runner;
        document = data;
        logger = log;
        ScheduleVocabulary.Apply();
        CheckLoop();
    }

    /// <summary>
    /// Looks for due events once a second. Started from Initialize, so the checks run on the
    /// thread that initialized the service (the UI thread, which owns the bound event list).
    /// </summary>
    private async void CheckLoop()
    {
        while (true)
        {
            await Task.Delay(1000);
            RunDueEvents();
        }
    }

    /// <summary>
    /// Runs every event whose time has come, events missed while the program was closed included.
    /// Each event leaves the saved list before its steps are handed to the runner, so it fires once.
    /// </summary>
    public void RunDueEvents()
    {
        var now = ScheduleParser.Clock();
        foreach (var due in document.Events.Where(e => e.ResultDate <= now).ToArray())
        {
            if (!document.Events.Remove(due))
            {
                continue;
            }
            if (due.Actions != null && due.Actions.Count > 0)
            {
                commandRunner.RegisterCommands(due.Actions.ToArray(), new RecordingSession());
            }
        }
    }

    /// <summary>
    /// Adds the event to the saved list; the list is bound to the events panel, so it is changed
    /// on the UI thread.
    /// </summary>
    public void Add(ScheduleParser scheduledEvent)
    {
        // The parser leaves the date unset when it cannot read the schedule; such an event is not
        // kept, or it would run at once.
        if (scheduledEvent.ResultDate == default(DateTime))
        {
            logger.Log(ResourceExtensions.GetResource("_ActionType_ScheduleEvent") + ": " + ResourceExtensions.GetResource("_Error"), NotificationType.Error, LogLevel.Normal);
            return;
        }
        AppEnvironment.RunOnUiThread(() => document.Events.Add(scheduledEvent));
        logger.Log(ResourceExtensions.GetResource("_ActionType_ScheduleEvent") + " " + scheduledEvent.ResultDate, NotificationType.Info, LogLevel.Normal);
    }
}
