namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

/// <summary>
/// The place of a kind of timeline among the rows.
/// </summary>
public record TimelineViewProperties(int Order);
