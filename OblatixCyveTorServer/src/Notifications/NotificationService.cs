using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// The users' notifications, as "Notification" documents. Every change is published as
/// NotificationsSaved.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase, IObserver<NotificationsSaved> notificationsSavedObserver,
    LongRunningTaskCancellationManager longRunningTaskCancellationManager, TimeProvider timeProvider)
{
    private const string DocumentType = "Notification";
    private static readonly TimeSpan MaxAge = TimeSpan.FromDays(30);

    private readonly SemaphoreSlim _createLock = new(1, 1);

    public async Task<Notification> CreateAsync(CreateNotification createNotification, CancellationToken cancellationToken)
    {
        Notification notification;

        await _createLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var now = timeProvider.GetUtcNow().UtcDateTime;
            var existing = await GetAllAsync(cancellationToken).ConfigureAwait(false);
            notification = new Notification
            {
                Id = existing.Select(n => n.Id).DefaultIfEmpty().Max() + 1,
                UserId = createNotification.UserId,
                Name = createNotification.Name,
                Link = createNotification.Link,
                SingleInstanceKey = createNotification.SingleInstanceKey,
                State = createNotification.State,
                ContentTranslationKey = createNotification.ContentTranslationKey,
                ErrorTranslationKey = createNotification.ErrorTranslationKey,
                TranslationValues = createNotification.TranslationValues,
                CreatedUtcTime = now,
                UpdatedUtcTime = now
            };
            await SaveAsync(notification, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _createLock.Release();
        }

        notificationsSavedObserver.OnNext(new NotificationsSaved([new SavedNotification(null, notification)]));
        return notification;
    }

    /// <summary>
    /// A failed task's notification shows its error text from now on.
    /// </summary>
    public Task SetErrorAsync(Notification notification, CancellationToken cancellationToken)
    {
        return UpdateAsync([notification], n => n with
        {
            State = NotificationState.Error,
            ContentTranslationKey = n.ErrorTranslationKey ?? n.ContentTranslationKey,
            IsRead = false
        }, cancellationToken);
    }

    public async Task DeleteAsync(Notification notification, CancellationToken cancellationToken)
    {
        await documentDatabase.DeleteAsync(DocumentType, notification.Id.ToString(), cancellationToken).ConfigureAwait(false);
        notificationsSavedObserver.OnNext(new NotificationsSaved([new SavedNotification(notification, notification)]));
    }

    public async Task<IEnumerable<Notification>> GetAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        return (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(n => n.UserId == userId);
    }

    public async Task MarkAsReadForUser(int userId, int[] notificationIds, CancellationToken cancellationToken)
    {
        var notifications = (await GetAllForUserAsync(userId, cancellationToken).ConfigureAwait(false))
            .Where(n => notificationIds.Contains(n.Id) && !n.IsRead)
            .ToArray();

        await UpdateAsync(notifications, n => n with { IsRead = true }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the in-progress notifications of tasks that no longer run (such as those of an
    /// earlier run of the server), and with deleteOlderThan30Days every notification not updated
    /// for 30 days.
    /// </summary>
    public async Task CollectGarbageAsync(bool deleteOlderThan30Days, CancellationToken cancellationToken)
    {
        var oldest = timeProvider.GetUtcNow().UtcDateTime - MaxAge;

        foreach (var notification in await GetAllAsync(cancellationToken).ConfigureAwait(false))
        {
            if (deleteOlderThan30Days && notification.UpdatedUtcTime < oldest
                || notification.State == NotificationState.InProgress && !longRunningTaskCancellationManager.IsRunning(notification.SingleInstanceKey))
            {
                await DeleteAsync(notification, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private Task<Notification[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return documentDatabase.GetAllAsync<Notification>(DocumentType, cancellationToken);
    }

    private Task SaveAsync(Notification notification, CancellationToken cancellationToken)
    {
        return documentDatabase.SaveAsync(DocumentType, notification.Id.ToString(), notification, cancellationToken);
    }

    private async Task UpdateAsync(IReadOnlyCollection<Notification> notifications, Func<Notification, Notification> update, CancellationToken cancellationToken)
    {
        var saved = new List<SavedNotification>();

        foreach (var notification in notifications)
        {
            var updated = update(notification) with { UpdatedUtcTime = timeProvider.GetUtcNow().UtcDateTime };
            await SaveAsync(updated, cancellationToken).ConfigureAwait(false);
            saved.Add(new SavedNotification(notification, updated));
        }

        if (saved.Count > 0)
        {
            notificationsSavedObserver.OnNext(new NotificationsSaved(saved.ToArray()));
        }
    }
}
