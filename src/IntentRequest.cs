using System;

/// <summary>
/// Declares a timed notification with text, a type and buttons that can expire or be dismissed.
/// </summary>
public interface IntentRequest {
    double DisplaySeconds { get; set; }
    string Text { get; set; }
    double Duration { get; }
    bool IsExpired { get; }
    Ixrelio.Common.Enums.NotificationType Type { get; set; }
    NotificationAction[] Buttons { get; }
    void Dismiss();
}
