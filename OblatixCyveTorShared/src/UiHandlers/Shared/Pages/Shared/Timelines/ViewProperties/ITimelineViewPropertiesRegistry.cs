namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

/// <summary>
/// How the pages show timelines: the device a kind of timeline is shown under, and the order of
/// the timeline rows. Each registration holds for the timelines whose key it matches.
/// </summary>
public interface ITimelineViewPropertiesRegistry
{
    void RegisterEnvironmentViewProperties(Func<TimelineViewPropertiesKey, bool> match, EnvironmentViewProperties properties);

    void RegisterTimelineViewProperties(Func<TimelineViewPropertiesKey, bool> match, TimelineViewProperties properties);
}
