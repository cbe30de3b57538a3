/*
 * Merges a device's tag timeline into its owner's server tag timeline. It checks the caller's
 * right and the timeline's kind, then reads all of the device timeline's public changes. It
 * appends them to the server timeline while holding that timeline's lock, and finally deletes the
 * device timeline.
 */
using System.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

/// <summary>
/// Moves the tags of a tag timeline that a device kept ("CyveTor/Tags") into its owner's server
/// Tag timeline, and deletes the device's one.
/// </summary>
public class MyTimelinesControllerService(ITimelineService timelineService, ServerTagTimelineService serverTagTimelineService,
    TimelineLockService timelineLockService, IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings appSettings)
{
    public async Task MergeTimelineIntoServerTagTimelineAsync(string timelineKey, CancellationToken cancellationToken)
    {
        // A caller without the EditTimelines right is stopped before any timeline is read.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);
        var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false)
                       ?? throw new NotFoundException($"Timeline '{timelineKey}' does not exist.");
        // Rejects timelines of another schema, and also the server tag timeline itself, which
        // would otherwise be merged into itself and then deleted.
        if (timeline.Schema.Type.Name != "CyveTor/Tags" || serverTagTimelineService.IsServerTagTimeline(timeline))
        {
            throw new SecurityException("Only a device's tag timeline can be merged.");
        }

        var serverTagTimeline = await serverTagTimelineService.GetServerTagTimelineAsync(timeline.OwnerId, cancellationToken).ConfigureAwait(false)
                                ?? throw new NotFoundException("The owner has no tag timeline on the server.");
        // Reads every change from the start, with a null position and int.MaxValue as the count,
        // before the lock is taken.
        var changes = (await timelineService.GetNewPublicChangesAsync(timelineKey, null, int.MaxValue, cancellationToken).ConfigureAwait(false)).Changes;

        using (var timelineLock = await timelineLockService.LockAndGetTimelineForUpdateAsync(serverTagTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            // Each change is copied with a null ChangeId, so the device timeline's ids are not
            // carried into the server timeline.
            await timelineService.AddChangesAsync(timelineLock.Timeline, changes.Select(c => c with { ChangeId = null }).ToArray(), "Merge",
                appSettings.GetSnapshot().GetCurrentSystemEnvironment(), false, cancellationToken).ConfigureAwait(false);
        }

        // Runs only after the append has returned, so a failed merge leaves the device timeline in
        // place.
        await timelineService.DeleteTimelineAsync(timelineKey, "Merged", null, cancellationToken).ConfigureAwait(false);
    }
}
