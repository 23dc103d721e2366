/*
 * Keeps a bindable list of notifications and ages it with a timer that ticks every 100
 * milliseconds on the dispatcher of the constructing thread. Notify builds a notification and adds
 * it through that dispatcher. Each tick advances Notification items, removes the expired ones and
 * trims the list to the newest maximum count.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Ixrelio.Common.Enums;

internal partial class WorkerPool : INotifier
{
    private readonly int _maxNotificationsCount;
    private readonly Dispatcher _dispatcher;
    private readonly DispatcherTimer _timer;
    private readonly ObservableCollection<IntentRequest> _notifications = new ObservableCollection<IntentRequest>();

    // Constructor with optional maxNotificationsCount parameter
    public WorkerPool(int maxNotificationsCount = 3)
    {
        this._maxNotificationsCount = maxNotificationsCount;
        // Captured here so that later adds from Notify run on the thread that created the pool,
        // which is also where the timer ticks.
        this._dispatcher = Dispatcher.CurrentDispatcher;
        this._timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        this._timer.Tick += this.OnTimerTick;
        this._timer.Start();
    }

    // Property for notifications
    public ObservableCollection<IntentRequest> Notifications => this._notifications;

    // Method to create a new notification
    public virtual IntentRequest Notify(string message, NotificationType notificationType, double expirationTime = 3, NotificationAction[] notificationButtons = null, bool sticky = false)
    {
        Notification notification = new Notification(message, notificationType, expirationTime, notificationButtons);
        this._dispatcher.Invoke(new Action(() =>
        {
            this._notifications.Add(notification);
        }));
        return notification;
    }

    // Ages the shown notifications, drops the expired ones and keeps at most the newest
    // _maxNotificationsCount.
    private void OnTimerTick(object sender, EventArgs e)
    {
        for (int i = this._notifications.Count - 1; i >= 0; i--)
        {
            var notification = this._notifications[i];
            (notification as Notification)?.Advance(this._timer.Interval.TotalSeconds);
            // With 5 unexpired items and a maximum of 3, indexes 4 to 2 stay, index 1 is below 5 -
            // 3 and is removed, and then index 0 is below 4 - 3 and is removed. Walking backward
            // keeps RemoveAt from shifting items not yet visited.
            if (notification.IsExpired || i < this._notifications.Count - this._maxNotificationsCount)
            {
                this._notifications.RemoveAt(i);
            }
        }
    }
}
