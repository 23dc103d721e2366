/*
 * Keeps a bounded, thread-safe queue of log entries and raises AddedNotification for each one
 * added. Both Log overloads hand the work to the thread pool, so calls return at once. Entries
 * from separate calls may arrive in any order, and the event fires on a pool thread with a null
 * sender. Exceptions become a single error entry through AddException, which routes web errors to
 * AddWebException.
 */
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Documents;

class NotificationLog : Logger
{
  public const int MaxQueueSize = 1000;
  readonly ConcurrentQueue<NotificationLogEntry> notifications = new ConcurrentQueue<NotificationLogEntry>();
  public ConcurrentQueue<NotificationLogEntry> Logs => notifications;
  public event EventHandler<NotificationLogEntry> AddedNotification;
  public void Log(string message, NotificationType type = NotificationType.Information, LogLevel level = LogLevel.Normal)
  {
    Task.Run(() => AddNotification(new NotificationLogEntry(message, type, level)));
  }
  /// <summary>
  /// Add exception notification
  /// </summary>
  public void Log(Exception ex, LogLevel level = LogLevel.Normal)
  {
    Task.Run(() => AddException(ex, level));
  }

  /// <summary>
  /// Add exception notification including all inner exceptions
  /// </summary>
  private void AddException(Exception ex, LogLevel level = LogLevel.Normal)
  {
    if (ex is System.Net.WebException webEx)
    {
      AddWebException(webEx, level);
      return;
    }

    if (ex.Message.StartsWith("Thread was being aborted."))
    {
      AddNotification(new NotificationLogEntry("Thread abort.", NotificationType.Error, level));
      return;
    }

    // Each inner exception adds a line such as " ----> IOException message / stack" under the
    // outer "InvalidOperationException message / stack" line.
    string message = ex.GetType().Name + " " + ex.Message + " / " + ex.StackTrace;
    while (ex.InnerException != null)
    {
      ex = ex.InnerException;

      message += Environment.NewLine + " ----> " + ex.GetType().Name + " " + ex.Message + " / " + ex.StackTrace;
    }

    AddNotification(new NotificationLogEntry(message, NotificationType.Error, level));
  }

  /// <summary>
  /// Add web exception notification (including the server response message)
  /// </summary>
  private void AddWebException(WebException ex, LogLevel level = LogLevel.Normal)
  {
    string serverMessage = null;

    if (ex.Response is HttpWebResponse response && response.StatusCode == System.Net.HttpStatusCode.NotFound)
    {
      serverMessage = "404 not found";
    }
    else
    {
      var stream = (ex.Response as HttpWebResponse)?.GetResponseStream();
      if (stream != null)
      {
        using (var sr = new System.IO.StreamReader(stream))
        {
          serverMessage = sr.ReadToEnd();
        }
      }
    }

    // A non-empty server body is followed directly by ex.ToString() with no separator. A response
    // that is not an HttpWebResponse, or a blank body, leaves just ex.ToString().
    AddNotification(new NotificationLogEntry(
      !string.IsNullOrWhiteSpace(serverMessage) ? serverMessage + ex : ex.ToString(), NotificationType.Error, level));
  }

  private void AddNotification(NotificationLogEntry notification)
  {
    try
    {
      // Drops the oldest entries until one slot is free, so the queue holds MaxQueueSize after the
      // enqueue. Failures here are only written to the console.
      while (notifications.Count >= MaxQueueSize)
      {
        NotificationLogEntry n;
        notifications.TryDequeue(out n);
      }

      notifications.Enqueue(notification);
      AddedNotification?.Invoke(null, notification);
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex);
    }
  }
}
