namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// What a new notification says and to whom.
/// </summary>
public record CreateNotification(
    int UserId,
    string? Name,
    string? Link,
    string? SingleInstanceKey,
    NotificationState State,
    string ContentTranslationKey,
    string? ErrorTranslationKey,
    IReadOnlyDictionary<string, string>? TranslationValues)
{
    /// <summary>
    /// The notification of a running task: it shows the in-progress text, and the error text if
    /// the task fails.
    /// </summary>
    public static CreateNotification UserInProgress(int userId, string name, string? link, string singleInstanceKey,
        string inProgressTranslationKey, string errorTranslationKey, IReadOnlyDictionary<string, string>? translationValues)
    {
        return new CreateNotification(userId, name, link, singleInstanceKey, NotificationState.InProgress,
            inProgressTranslationKey, errorTranslationKey, translationValues);
    }
}
