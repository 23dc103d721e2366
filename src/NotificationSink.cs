using Ixrelio.Common.Enums;

/// <summary>
/// The notifier the services report to (AppBootstrap.Notifier). It shows each notification as a
/// toast through the messenger (WorkerPool); one that must stay open is kept until dismissed. No
/// setting governs notifications, so the settings AppBootstrap passes are not kept.
/// </summary>
internal class NotificationSink : INotifier
{
    private INotifier messenger;

    public void Initialize(SettingsManager settings, INotifier messenger)
    {
        this.messenger = messenger;
    }

    public IntentRequest Notify(string message, NotificationType type = NotificationType.Normal, double duration = 3.0, NotificationAction[] actions = null, bool keepOpen = false)
    {
        return messenger.Notify(message, type, keepOpen ? double.MaxValue : duration, actions, keepOpen);
    }
}
