/*
 * Loads a single timeline, by key or as an object, and throws NotFoundException or
 * SecurityException before anything is returned. It also reports the timeline's owner, device
 * record and lock state. The checks run in a fixed order: existence, then the change-log filter,
 * then access through TimelineServiceHelper. Deletion reuses the same lookup with Delete access,
 * which only the owner passes, and only then calls the service.
 */
using System.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// One timeline for the current user: NotFoundException when it does not exist (or has no change
/// log the server keeps, when one is asked for), SecurityException without the access.
/// </summary>
public class TimelineHandlerHelper(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    TimelineServiceHelper timelineServiceHelper, TimelineLockService timelineLockService, IUserDatabase userDatabase)
{
    /// <summary>
    /// Fetches by key and hands the result, null included, to the overload that does every check.
    /// </summary>
    public async Task<GetTimelineResult> GetTimelineAsync(string timelineKey, TimelineAccessType accessType, IncludeTimelineSourceType includeSourceType, CancellationToken cancellationToken)
    {
        var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
        return await GetTimelineAsync(timeline, accessType, includeSourceType, cancellationToken).ConfigureAwait(false);
    }

    public async Task<GetTimelineResult> GetTimelineAsync(Timeline? timeline, TimelineAccessType accessType, IncludeTimelineSourceType includeSourceType, CancellationToken cancellationToken)
    {
        if (timeline == null)
        {
            throw new NotFoundException("Timeline does not exist.");
        }

        // With WithPublicChangeLog, a timeline with an ExternalAddress counts as not found rather
        // than forbidden.
        if (includeSourceType == IncludeTimelineSourceType.WithPublicChangeLog && timeline.ExternalAddress != null)
        {
            throw new NotFoundException("Timeline has no change log.");
        }

        // The device record may be null; it is passed to the access check and returned in the
        // result.
        var timelineEnvironment = await timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken).ConfigureAwait(false);
        // The owner always passes. View and Read need ViewAnyTimeline, and the edit kinds need
        // EditTimelines, on the server or through a team. Write and Delete pass only for the
        // owner.
        if (!await timelineServiceHelper.HasAccessToTimelineAsync(timeline, timelineEnvironment, accessType, cancellationToken).ConfigureAwait(false))
        {
            throw new SecurityException($"No {accessType} access to timeline.");
        }

        // The owner is loaded only after access is granted.
        var owner = await userDatabase.GetUserAsync(timeline.OwnerId, cancellationToken).ConfigureAwait(false);
        // IsUpdating is the lock state from TimelineLockService at this moment.
        return new GetTimelineResult(owner!, timeline, timelineEnvironment, timelineLockService.IsTimelineLocked(timeline.TimelineKey));
    }

    /// <summary>
    /// Delete maps to no operation, so the lookup throws for anyone but the owner before the
    /// service deletes anything.
    /// </summary>
    public async Task DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken)
    {
        await GetTimelineAsync(timelineKey, TimelineAccessType.Delete, IncludeTimelineSourceType.All, cancellationToken).ConfigureAwait(false);
        await timelineService.DeleteTimelineAsync(timelineKey, "Deleted by its owner", null, cancellationToken).ConfigureAwait(false);
    }
}
