namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// A message for one user, stored as a "Notification" document. Its text is the translation of
/// ContentTranslationKey with TranslationValues put in.
/// </summary>
public record Notification
{
    public int Id { get; init; }

    public int UserId { get; init; }

    public string? Name { get; init; }

    public string? Link { get; init; }

    /// <summary>
    /// The key of the task it reports on, for a task's notification.
    /// </summary>
    public string? SingleInstanceKey { get; init; }

    public NotificationState State { get; init; }

    public string ContentTranslationKey { get; init; }

    public string? ErrorTranslationKey { get; init; }

    public IReadOnlyDictionary<string, string>? TranslationValues { get; init; }

    public bool IsRead { get; init; }

    public DateTime CreatedUtcTime { get; init; }

    public DateTime UpdatedUtcTime { get; init; }
}
