using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// The timelines the pages show, by user.
/// </summary>
public class TimelinesHandlerService(TimelineServiceHelper timelineServiceHelper, IUserDatabase userDatabase, IUserAccessor userAccessor, GlobalAppSettings appSettings,
    ServerTagTimelineService serverTagTimelineService)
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

        var users = (await userDatabase.GetUsersAsync(cancellationToken, timelines.Select(t => t.OwnerId).Distinct().ToArray()).ConfigureAwait(false)).ToDictionary(u => u.UserId);
        return new TimelinesForEnvironmentResult(
            appSettings.GetSnapshot().GetDayStartShift().Shift,
            timelines.GroupBy(t => t.OwnerId).Where(g => users.ContainsKey(g.Key))
                .Select(g => new TimelinesUserModel(g.Key, users[g.Key].Username, users[g.Key].DisplayName,
                    g.Select(t => new TimelineItemModel(t.TimelineKey, t.Name, t.Schema?.Type.Name, t.EnvironmentId)).ToArray()))
                .ToArray(),
            await serverTagTimelineService.GetServerTagTimelineAsync(userAccessor.User.UserId, cancellationToken).ConfigureAwait(false) != null);
    }
}

public record TimelinesForEnvironmentResult(TimeSpan ShiftDayStart, TimelinesUserModel[] Users, bool ServerTimelineExists);

public record TimelinesUserModel(int UserId, string Username, string DisplayName, TimelineItemModel[] Timelines);

public record TimelineItemModel(string TimelineKey, string Name, string? TimelineType, string EnvironmentId);
