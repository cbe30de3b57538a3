/*
 * Authenticated endpoints that list the signed-in user's notifications with translated text and
 * mark chosen ones as read. Both actions take the user id from the user accessor rather than from
 * the request, and hand storage work to the notification service.
 */
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

[Authorize]
[Route("ui-api/notifications")]
public class NotificationsController : Controller
{
    private readonly NotificationService _notificationService;
    private readonly TranslationCache _translationCache;
    private readonly IUserAccessor _userAccessor;

    public NotificationsController(NotificationService notificationService, TranslationCache translationCache, IUserAccessor userAccessor)
    {
        _notificationService = notificationService;
        _translationCache = translationCache;
        _userAccessor = userAccessor;
    }
    
    [HttpGet]
    [Route("")]
    public async Task<NotificationViewModel[]> Get(CancellationToken cancellationToken)
    {
        var notifications = await _notificationService.GetAllForUserAsync(_userAccessor.User.UserId, cancellationToken)
            .ConfigureAwait(false);

        // The translation is requested with useCache set to false, and one instance is shared by
        // every view model built below.
        var translation = await _translationCache
            .GetTranslationAsync(useCache: false, cancellationToken)
            .ConfigureAwait(false);

        return notifications
            .Select(notification => NotificationViewModel.Create(notification, translation))
            .OrderByDescending(x => x.UpdatedUtcTime)
            .ToArray();
    }
    
    [HttpPost]
    [Route("markAsRead")]
    public Task MarkAsRead([FromBody] MarkAsReadNotificationsResource resource, CancellationToken cancellationToken)
    {
        // The service task is returned without awaiting, so the request completes when that task
        // does.
        return _notificationService.MarkAsReadForUser(_userAccessor.User.UserId, resource.NotificationIds, cancellationToken);
    }
}
