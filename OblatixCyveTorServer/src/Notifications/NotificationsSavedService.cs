/*
 * Pushes a server-sent event to users whenever notifications are saved. Start subscribes once to
 * the injected observable, and each emitted batch sends one NotificationsSavedEvent per saved
 * notification to its owner. A batch of three notifications for one user therefore sends that user
 * three events. The event carries no notification data. Dispose ends the subscription.
 */
using System;
using Oblatix.CyveTor.Shared.Ipc;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services;

namespace Oblatix.CyveTor.Server.Notifications;

public class NotificationsSavedService : IDisposable
{
    private readonly ISseSender _sseSender;
    private readonly IObservable<NotificationsSaved> _notificationsSavedObservable;
    private IDisposable? _notificationsSavedSubscription;

    public NotificationsSavedService(ISseSender sseSender, IObservable<NotificationsSaved> notificationsSavedObservable)
    {
        _sseSender = sseSender;
        _notificationsSavedObservable = notificationsSavedObservable;
    }

    public void Start()
    {
        // The field is never cleared, so Start also throws after Dispose.
        if (_notificationsSavedSubscription != null)
        {
            throw new InvalidOperationException($"{nameof(NotificationsSavedService)} already started");
        }

        _notificationsSavedSubscription = _notificationsSavedObservable.Subscribe(OnNotificationsSaved);
    }

    private void OnNotificationsSaved(NotificationsSaved notificationsSaved)
    {
        foreach (var savedNotification in notificationsSaved.Notifications)
        {
            // The user id comes from the before-save state and falls back to the after-save state
            // when there is no before state.
            var userId = savedNotification.NotificationBeforeSave?.UserId ?? savedNotification.NotificationAfterSave.UserId;
            var sseEvent = new NotificationsSavedEvent();
            _sseSender.Send(userId, sseEvent);
        }
    }

    public void Dispose()
    {
        _notificationsSavedSubscription?.Dispose();
    }
}
