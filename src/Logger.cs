using System;

internal interface Logger {
    /// <summary>
    /// Optional defaults are compiled into callers, so changing them takes effect only once callers
    /// are rebuilt.
    /// </summary>
    void Log(System.Exception p0, LogLevel p1 = LogLevel.Normal);
    void Log(string p0, Ixrelio.Common.Enums.NotificationType p1 = default(Ixrelio.Common.Enums.NotificationType), LogLevel p2 = LogLevel.Normal);
    System.Collections.Concurrent.ConcurrentQueue<NotificationLogEntry> Logs { get; }
    event EventHandler<NotificationLogEntry> AddedNotification;
}

internal enum LogLevel {
    Normal,
    Extended,
    Verbose
}
