namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// Published after notifications were created or changed.
/// </summary>
public record NotificationsSaved(SavedNotification[] Notifications);

/// <summary>
/// One notification before (null for a new one) and after it was saved.
/// </summary>
public record SavedNotification(Notification? NotificationBeforeSave, Notification NotificationAfterSave);
