using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The timelines the current user may use in the given way.
/// </summary>
public interface ITimelineReader
{
    IAsyncEnumerable<Timeline> GetTimelinesAsync(TimelineAccessType accessType = TimelineAccessType.Read, CancellationToken cancellationToken = default);
}
