namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services;

/// <summary>
/// Tells the browser that the user's notifications changed; it carries nothing else.
/// </summary>
public class NotificationsSavedEvent
{
}
