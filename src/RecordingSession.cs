using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Secure;

/// <summary>
/// The status and log of one utterance, from recording through recognition to the command, text or
/// answer it produced. DiagnosticsLogger keeps the sessions for the log viewer.
/// </summary>
internal class RecordingSession : Logger
{
    private readonly ConcurrentQueue<NotificationLogEntry> logs = new ConcurrentQueue<NotificationLogEntry>();

    public event EventHandler<NotificationLogEntry> AddedNotification;

    public RecordingStatus RecordingStatus { get; private set; }

    public CommandStatus CommandStatus { get; private set; }

    /// <summary>The recognized text.</summary>
    public string Phrase { get; set; }

    /// <summary>The toast that shows the phrase while it is processed.</summary>
    public IntentRequest Notification { get; set; }

    /// <summary>Variables taken from the phrase by the matched command.</summary>
    public ObservableCollection<StaticVariable> Scope { get; } = new ObservableCollection<StaticVariable>();

    public bool IsSendingData { get; set; }

    public bool IsReceivingData { get; set; }

    /// <summary>Set while a command waits for a spoken reply; the reply then goes to the command instead of being spoken.</summary>
    public bool WaitsResponseFromAlice { get; set; }

    public ConcurrentQueue<NotificationLogEntry> Logs => logs;

    public void SetStatus(RecordingStatus status)
    {
        RecordingStatus = status;
        Log(status.ToString(), NotificationType.Trace, LogLevel.Verbose);
    }

    public void SetCommandStatus(CommandStatus status)
    {
        CommandStatus = status;
        Log(status.ToString(), NotificationType.Trace, LogLevel.Verbose);
    }

    public void Log(string message, NotificationType type = NotificationType.Information, LogLevel level = LogLevel.Normal)
    {
        var entry = new NotificationLogEntry(message, type, level);
        logs.Enqueue(entry);
        AddedNotification?.Invoke(this, entry);
    }

    public void Log(Exception exception, LogLevel level = LogLevel.Normal)
    {
        Log(exception.GetType().Name + " " + exception.Message, NotificationType.Error, level);
    }

    public override string ToString()
    {
        return Phrase;
    }
}
