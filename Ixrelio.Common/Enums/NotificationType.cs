namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Kind of a notification or log entry; the Notify step stores its index and shows the label "_NotificationType_&lt;Name&gt;".
    /// </summary>
    public enum NotificationType
    {
        None,
        Normal,
        Information,
        Info,
        Good,
        Bad,
        Success,
        Warning,
        Error,
        Concern,
        IllegalAction,
        Filed,
        Problem,
        Message,
        Notification,
        Notify,
        InformationNotification,
        Request,
        SavedInfo,
        Trace,
        Typing
    }
}
