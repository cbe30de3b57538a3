/*
 * Streams the timelines the current caller may use for a requested kind of access: all timelines
 * come from the timeline service, the helper filters them, and the result is yielded one by one.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines;

public class ServerTimelineReader(ITimelineService timelineService, TimelineServiceHelper timelineServiceHelper) : ITimelineReader
{
	/// <summary>
	/// EnumeratorCancellation lets a token supplied through WithCancellation reach the service
	/// calls.
	/// </summary>
	public async IAsyncEnumerable<Timeline> GetTimelinesAsync(TimelineAccessType accessType = TimelineAccessType.Read, [EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		// Loads every timeline before filtering, so the whole set is in memory before the first
		// item is yielded.
		var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
		// Read and Modify use the helper's async check with different operations, while Write and
		// Delete share one synchronous owner check. Any other value throws, but only once
		// enumeration starts.
		var authorizedTimelines = accessType switch
		{
			TimelineAccessType.Read => await timelineServiceHelper.GetAuthorizedTimelinesAsync(timelines, Operation.ViewAnyTimeline, cancellationToken).ConfigureAwait(false),
			TimelineAccessType.Modify => await timelineServiceHelper.GetAuthorizedTimelinesAsync(timelines, Operation.EditTimelines, cancellationToken).ConfigureAwait(false),
			TimelineAccessType.Write or TimelineAccessType.Delete => timelines.Where(t => timelineServiceHelper.HasWriteAccessToTimeline(t.OwnerId)).ToArray(),
			_ => throw new ArgumentOutOfRangeException(nameof(accessType), accessType, "Invalid access type.")
		};

		foreach (var timeline in authorizedTimelines)
		{
			yield return timeline;
		}
	}
}
