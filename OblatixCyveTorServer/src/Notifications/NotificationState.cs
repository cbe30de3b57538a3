namespace Oblatix.CyveTor.Server.Notifications;

public enum NotificationState
{
    Info,
    InProgress,
    Error
}
