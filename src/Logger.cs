/*
 * Declares logging of exceptions or messages at a chosen detail level. Entries are kept in a
 * concurrent queue, and an event is raised for each added notification entry.
 */
using System;

internal interface Logger {
    void Log(System.Exception exception, LogLevel level = LogLevel.Normal);
    void Log(string message, Ixrelio.Common.Enums.NotificationType type = default(Ixrelio.Common.Enums.NotificationType), LogLevel level = LogLevel.Normal);
    System.Collections.Concurrent.ConcurrentQueue<NotificationLogEntry> Logs { get; }
    event EventHandler<NotificationLogEntry> AddedNotification;
}

internal enum LogLevel {
    Normal,
    Extended,
    Verbose
}
