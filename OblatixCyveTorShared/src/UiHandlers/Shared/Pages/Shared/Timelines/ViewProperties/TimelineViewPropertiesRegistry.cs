/*
 * Collects view-property registrations for devices and timeline rows, each a match predicate
 * paired with its properties, in lists that several threads can add to.
 */
using System.Collections.Immutable;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

public class TimelineViewPropertiesRegistry : ITimelineViewPropertiesRegistry
{
    /// <summary>
    /// Each list is replaced as a whole, so a reader never sees a half-added entry, and
    /// registration order is kept.
    /// </summary>
    private ImmutableList<(Func<TimelineViewPropertiesKey, bool> Match, EnvironmentViewProperties Properties)> _environmentViewProperties = [];
    private ImmutableList<(Func<TimelineViewPropertiesKey, bool> Match, TimelineViewProperties Properties)> _timelineViewProperties = [];

    public void RegisterEnvironmentViewProperties(Func<TimelineViewPropertiesKey, bool> match, EnvironmentViewProperties properties)
    {
        // Update retries the add if another registration swapped the list in between, so no
        // registration is lost.
        ImmutableInterlocked.Update(ref _environmentViewProperties, l => l.Add((match, properties)));
    }

    public void RegisterTimelineViewProperties(Func<TimelineViewPropertiesKey, bool> match, TimelineViewProperties properties)
    {
        ImmutableInterlocked.Update(ref _timelineViewProperties, l => l.Add((match, properties)));
    }
}
