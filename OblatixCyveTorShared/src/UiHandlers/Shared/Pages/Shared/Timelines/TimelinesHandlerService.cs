using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// The timelines the pages show, by user.
/// </summary>
public class TimelinesHandlerService(TimelineServiceHelper timelineServiceHelper, IUserDatabase userDatabase, IUserAccessor userAccessor, GlobalAppSettings appSettings,
    ServerTagTimelineService serverTagTimelineService, TeamDatabase teamDatabase)
{
    /// <summary>
    /// The timelines of a device that the current user may see, by their users; null when there is
    /// none. ServerTimelineExists tells whether the user has a tag timeline on the server.
    /// </summary>
    public async Task<TimelinesForEnvironmentResult?> GetTimelinesForEnvironment(string environmentId, CancellationToken cancellationToken)
    {
        var timelines = (await timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => t.EnvironmentId == environmentId).ToArray();
        if (timelines.Length == 0)
        {
            return null;
        }

        return new TimelinesForEnvironmentResult(
            appSettings.GetSnapshot().GetDayStartShift().Shift,
            await GroupByUserAsync(timelines, cancellationToken).ConfigureAwait(false),
            await serverTagTimelineService.GetServerTagTimelineAsync(userAccessor.User.UserId, cancellationToken).ConfigureAwait(false) != null);
    }

    /// <summary>
    /// The timelines the current user may see of the types (all when none), created by the end of
    /// the date, of the team's members (on their devices when the membership names one) or of the
    /// users, by their users.
    /// </summary>
    public async Task<TimelinesForEnvironmentResult> GetTimelines(string[] timelineTypes, int? teamId, string[]? userIds, DateOnly date, CancellationToken cancellationToken)
    {
        var members = teamId == null ? null : (await teamDatabase.GetAsync(teamId.Value, cancellationToken).ConfigureAwait(false))?.Members ?? [];
        var timelines = (await timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => (timelineTypes.Length == 0 || timelineTypes.Contains(t.Schema.Type.Name))
                        && DateOnly.FromDateTime(t.CreatedUtcTime) <= date
                        && (members == null || members.Any(m => m.UserId == t.OwnerId && (m.EnvironmentId == null || m.EnvironmentId == t.EnvironmentId)))
                        && (userIds is not { Length: > 0 } || userIds.Contains(t.OwnerId.ToString())))
            .ToArray();
        return new TimelinesForEnvironmentResult(appSettings.GetSnapshot().GetDayStartShift().Shift, await GroupByUserAsync(timelines, cancellationToken).ConfigureAwait(false), false);
    }

    private async Task<TimelinesUserModel[]> GroupByUserAsync(Timeline[] timelines, CancellationToken cancellationToken)
    {
        var users = (await userDatabase.GetUsersAsync(cancellationToken, timelines.Select(t => t.OwnerId).Distinct().ToArray()).ConfigureAwait(false)).ToDictionary(u => u.UserId);
        return timelines.GroupBy(t => t.OwnerId).Where(g => users.ContainsKey(g.Key))
            .Select(g => new TimelinesUserModel(g.Key, users[g.Key].Username, users[g.Key].DisplayName,
                g.Select(t => new TimelineItemModel(t.TimelineKey, t.Name, t.Schema?.Type.Name, t.EnvironmentId)).ToArray()))
            .ToArray();
    }
}

public record TimelinesForEnvironmentResult(TimeSpan ShiftDayStart, TimelinesUserModel[] Users, bool ServerTimelineExists);

public record TimelinesUserModel(int UserId, string Username, string DisplayName, TimelineItemModel[] Timelines);

public record TimelineItemModel(string TimelineKey, string Name, string? TimelineType, string EnvironmentId);
