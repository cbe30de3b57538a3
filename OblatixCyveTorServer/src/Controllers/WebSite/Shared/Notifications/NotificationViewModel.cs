/*
 * Turns a stored notification into what the UI shows. Its message is translated from the content
 * translation key and the stored values. The other fields are copied unchanged.
 */
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

/// <summary>
/// A notification as the UI shows it, with its text translated.
/// </summary>
public record NotificationViewModel(int Id, string? Name, string? Link, string? SingleInstanceKey, NotificationState State,
    string Message, bool IsRead, DateTime UpdatedUtcTime)
{
    public static NotificationViewModel Create(Notification notification, Translation translation)
    {
        // The translated message takes the place of ContentTranslationKey and TranslationValues,
        // which the view model does not carry.
        return new NotificationViewModel(notification.Id, notification.Name, notification.Link, notification.SingleInstanceKey, notification.State,
            NotificationExtensions.GetTranslatedMessageFromValues(translation, notification.ContentTranslationKey, notification.TranslationValues),
            notification.IsRead, notification.UpdatedUtcTime);
    }
}
