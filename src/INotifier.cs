using Ixrelio.Common.Enums;

/// <summary>
///     Уведомитель
/// </summary>
public interface INotifier
{
    /// <summary>
    ///     Показать уведомление
    /// </summary>
    IntentRequest Notify(string message, NotificationType type = NotificationType.Normal, double duration = 3.0, NotificationAction[] actions = null,
        bool keepOpen = false);
}
