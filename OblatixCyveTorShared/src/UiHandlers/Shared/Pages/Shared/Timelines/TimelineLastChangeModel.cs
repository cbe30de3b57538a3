/*
 * A timeline key paired with its latest change id.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public record TimelineLastChangeModel(string TimelineKey, string LastChangeId);
