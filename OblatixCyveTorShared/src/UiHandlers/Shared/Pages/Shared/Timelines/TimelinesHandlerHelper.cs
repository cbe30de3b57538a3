/*
 * Lists timelines for the pages. It filters the service's timelines by key, ownership, device,
 * schema type and source, then keeps those the current user may view. It then loads their device
 * records and owners in one query each. All three collections in the result come from the visible
 * set, so devices and users of filtered-out timelines are left out.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// The timelines the current user may see, filtered as asked, with their devices and owners.
/// </summary>
public class TimelinesHandlerHelper(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    TimelineServiceHelper timelineServiceHelper, IUserAccessor userAccessor, IUserDatabase userDatabase)
{
    /// <summary>
    /// A filter left null (or, for environmentId, empty) lets every timeline through; ownedOnly
    /// keeps the current user's own.
    /// </summary>
    public async Task<GetTimelinesResult> GetTimelinesAsync(string? timelineKey, bool ownedOnly, string[]? environmentId, string? schemaName,
        IncludeTimelineSourceType includeSourceType, CancellationToken cancellationToken)
    {
        // Unlike TimelineServiceHelper, this does not check HasValue before reading User.
        var currentUserId = userAccessor.User.UserId;
        // These filters are deferred and run once, when GetAuthorizedTimelinesAsync materializes
        // the sequence.
        var timelines = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => timelineKey == null || t.TimelineKey == timelineKey)
            .Where(t => !ownedOnly || t.OwnerId == currentUserId)
            .Where(t => environmentId == null || environmentId.Length == 0 || environmentId.Contains(t.EnvironmentId))
            .Where(t => schemaName == null || t.Schema.Type.Name == schemaName)
            .Where(t => includeSourceType == IncludeTimelineSourceType.All || t.ExternalAddress == null);
        // Holding ViewAnyTimeline keeps everything filtered; otherwise only own timelines and
        // those of authorized teams' members remain.
        var visible = await timelineServiceHelper.GetAuthorizedTimelinesAsync(timelines, Operation.ViewAnyTimeline, cancellationToken).ConfigureAwait(false);

        // A set of device ids makes each environment test a hash lookup.
        var environmentIds = visible.Select(t => t.EnvironmentId).ToHashSet();
        var environments = (await timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(e => environmentIds.Contains(e.Environment.EnvironmentId))
            .ToArray();
        // Distinct owner ids ask for each owner once.
        var users = await userDatabase.GetUsersAsync(cancellationToken, visible.Select(t => t.OwnerId).Distinct().ToArray()).ConfigureAwait(false);

        // Users are keyed by id so callers can look up each timeline's OwnerId.
        return new GetTimelinesResult(visible, environments, users.ToDictionary(u => u.UserId));
    }

    /// <summary>
    /// Only its owner republishes a timeline.
    /// </summary>
    public bool CanTimelineBeRepublished(Timeline timeline, int userId) => timeline.OwnerId == userId;
}
