using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// Which timelines the current user may use: their own always; others' with the operation on the
/// server, or on a team the owner (or the owner's device) is a member of.
/// </summary>
public class TimelineServiceHelper(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, TeamDatabase teamDatabase, ITimelineService timelineService)
{
    public async Task<Timeline[]> GetAuthorizedTimelinesAsync(IEnumerable<Timeline> timelines, Operation operation, CancellationToken cancellationToken)
    {
        var token = authorizationTokenAccessor.Token;
        if (token.IsAuthorized(operation))
        {
            return timelines.ToArray();
        }

        var teamIds = token.GetAuthorizedTeamIds(operation).ToHashSet();
        var members = teamIds.Count == 0
            ? []
            : (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(t => teamIds.Contains(t.TeamId)).SelectMany(t => t.Members).ToArray();
        var currentUserId = userAccessor.HasValue ? userAccessor.User.UserId : (int?) null;

        return timelines.Where(t => t.OwnerId == currentUserId
                                    || members.Any(m => m.UserId == t.OwnerId && (m.EnvironmentId == null || m.EnvironmentId == t.EnvironmentId)))
            .ToArray();
    }

    /// <summary>
    /// The timelines the current user may view: their own and those they may read.
    /// </summary>
    public async Task<Timeline[]> GetTimelinesVisibleToCurrentUserAsync(CancellationToken cancellationToken)
    {
        return await GetAuthorizedTimelinesAsync(await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false), Operation.ViewAnyTimeline, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> HasAccessToTimelineAsync(Timeline timeline, TimelineEnvironment? timelineEnvironment, TimelineAccessType accessType, CancellationToken cancellationToken)
    {
        var operation = accessType switch
        {
            TimelineAccessType.View or TimelineAccessType.Read => Operation.ViewAnyTimeline,
            TimelineAccessType.Edit or TimelineAccessType.EditLog or TimelineAccessType.Modify or TimelineAccessType.ManageAll or TimelineAccessType.Input => Operation.EditTimelines,
            _ => (Operation?) null
        };

        return HasWriteAccessToTimeline(timeline.OwnerId)
               || operation != null && (await GetAuthorizedTimelinesAsync([timeline], operation.Value, cancellationToken).ConfigureAwait(false)).Length == 1;
    }

    /// <summary>
    /// The same check for a timeline known by its owner and device.
    /// </summary>
    public Task<bool> HasAccessToTimelineAsync(int ownerId, string? deviceDisplayName, string? environmentId, TimelineAccessType accessType, CancellationToken cancellationToken)
    {
        return HasAccessToTimelineAsync(new Timeline { OwnerId = ownerId, EnvironmentId = environmentId }, null, accessType, cancellationToken);
    }

    public bool HasWriteAccessToTimeline(int ownerId) => userAccessor.HasValue && userAccessor.User.UserId == ownerId;
}
