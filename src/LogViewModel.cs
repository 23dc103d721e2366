/*
 * Shows log entries from the application logger as paragraphs in a bound FlowDocumentScrollViewer,
 * filtered by level. The constructor subscribes to the logger's AddedNotification event. CleanUp
 * unsubscribes and empties the document, so it must run before the view model is dropped. New
 * entries are appended on the UI thread. RefreshDocument rebuilds the whole document from the
 * logger's stored entries, and changing IsExtendedModeEnabled triggers that rebuild.
 */
using Ixrelio.Common;
using Jaldenex;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

class LogViewModel : ViewModelBase
{
  public LogViewModel()
  {
    isExtendedEnabled = true;
    state = AppBootstrap.SettingsRoot.Device.State;
    helpLog = AppBootstrap.Logger;
    areVerboseNotificationsEnabled = AppEnvironment.IsVerboseLog;
    helpLog.AddedNotification += HelpLog_AddedNotification;
    clearCommand = new RelayCommand(Clear);
  }
  public override void CleanUp()
  {
    helpLog.AddedNotification -= HelpLog_AddedNotification;
    FlowDocument?.Document.Blocks.Clear();
    base.CleanUp();
  }
  private void HelpLog_AddedNotification(object sender, NotificationLogEntry notification)
  {
    // Filtering and the null check run before dispatching, so hidden entries never reach the UI
    // thread.
    if (!ShowNotification(notification.Level) || FlowDocument == null)
    {
      return;
    }

    //Make sure it gets executed on UI
    AppEnvironment.RunOnUiThread(() =>
    {
      // Checked again because FlowDocument can change between the event and the dispatched
      // callback.
      if (FlowDocument == null)
      {
        return;
      }

      // New output is followed only when the view is within 50 units of the bottom.
      // ScrollableHeight 1000 with VerticalOffset 960 gives 40, so it scrolls; an offset of 900
      // gives 100, so it stays put.
      bool scrollToEnd = Math.Abs(Scroll.ScrollableHeight - Scroll.VerticalOffset) < 50;
      while (FlowDocument.Document.Blocks.Count > NotificationLog.MaxQueueSize)
      {
        //remove first element
        FlowDocument.Document.Blocks.Remove(FlowDocument.Document.Blocks.FirstBlock);
        scrollToEnd = false;
      }

      //Add the document element
      FlowDocument.Document.Blocks.Add(new Paragraph(notification.ToInline()));

      if (scrollToEnd)
      {
        Scroll?.ScrollToEnd();
      }
    }, System.Windows.Threading.DispatcherPriority.Normal);
  }

  /// <summary>
  /// Force updating of the list by first clearing the list and inserting new notifications
  /// </summary>
  public void RefreshDocument()
  {
    try
    {
      // The filtered entries are copied into an array before the document is cleared, and any
      // exception during the rebuild is swallowed.
      var list = helpLog.Logs.Where(n => ShowNotification(n.Level)).ToArray();

      FlowDocument?.Document.Blocks.Clear();

      foreach (var notification in list)
      {
        FlowDocument?.Document.Blocks.Add(new Paragraph(notification.ToInline()));
      }

      Scroll?.ScrollToEnd();
    }
    catch
    {
      //ignore
    }
  }

  public FlowDocumentScrollViewer FlowDocument { set; get; }
  public ScrollViewer Scroll { set; get; }

  public DeviceViewState State => state;

  public bool IsExtendedModeEnabled
  {
    get => isExtendedEnabled;
    set
    {
      if (isExtendedEnabled == value)
      {
        return;
      }

      isExtendedEnabled = value;
      RefreshDocument();
      RaisePropertyChanged("IsExtendedModeEnabled");
    }
  }

  /// <summary>
  /// Compares visibility with the current visibility settings
  /// </summary>
  private bool ShowNotification(LogLevel level)
  {
    switch (level)
    {
      case LogLevel.Extended: return IsExtendedModeEnabled;
      // Verbose entries need both the verbose setting and extended mode. Normal entries are always
      // shown, and any other level falls through to true.
      case LogLevel.Verbose: return areVerboseNotificationsEnabled && IsExtendedModeEnabled;
      case LogLevel.Normal: return true;
    }

    return true;
  }

  public ICommand ClearCommand => clearCommand;

  /// <summary>
  /// Clear notifications
  /// </summary>
  private void Clear()
  {
    FlowDocument?.Document.Blocks.Clear();

    // Drains the logger's queue one entry at a time, then clears the diagnostics list and its
    // selection.
    while (helpLog.Logs.Count > 0)
    {
      NotificationLogEntry nmessage;
      helpLog.Logs.TryDequeue(out nmessage);
    }

    AppBootstrap.DiagnosticsLogger.Items.Clear();
    AppBootstrap.DiagnosticsLogger.SelectedItem = null;
  }


  bool isExtendedEnabled;

  /// <summary>
  /// Read once in the constructor, so later changes to AppEnvironment.IsVerboseLog don't affect
  /// filtering.
  /// </summary>
  readonly bool areVerboseNotificationsEnabled;

  readonly DeviceViewState state;

  Logger helpLog;

  ICommand clearCommand;
}
