/*
 * Request body listing the notification ids to mark as read.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

public record MarkAsReadNotificationsResource(int[] NotificationIds);
