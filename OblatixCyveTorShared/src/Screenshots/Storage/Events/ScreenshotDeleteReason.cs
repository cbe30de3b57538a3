namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Events;

/// <summary>
/// Why a screenshot was deleted: one the user picked, those of a time the user picked, or those
/// of deleted tracked data.
/// </summary>
public enum ScreenshotDeleteReason
{
    UserInitiated,
    UserInitiatedBulk,
    Simple
}
