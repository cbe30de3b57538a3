/*
 * Lists the users and devices that reports can cover, both taken from the current timeline list.
 * Users are the owners of at least one timeline, and devices are the timelines' environments, each
 * with its timelines. Environment records only supply device names.
 */
using Oblatix.CyveTor.Shared.Identity;
using Oblatix.CyveTor.Shared.TimeLine;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries;

/// <summary>
/// A user that reports can be run for.
/// </summary>
public record CommonReportUser(int UserId, string Username, string DisplayName, ServerUserStatus Status);

/// <summary>
/// The users and devices that reports are run over.
/// </summary>
public class CommonReportingQueries(IUserDatabase userDatabase, ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase)
{
    /// <summary>
    /// The users who own a timeline.
    /// </summary>
    public async Task<CommonReportUser[]> GetAllUsersWithActiveTimelinesAsync(CancellationToken cancellationToken = default)
    {
        // The set removes duplicates, so an owner of several timelines counts once.
        var ownerIds = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Select(t => t.OwnerId).ToHashSet();
        // Archived users are included, so owners of archived accounts still appear.
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = true }, cancellationToken).ConfigureAwait(false);
        // The display name falls back to the username when it is null.
        return users.Where(u => ownerIds.Contains(u.UserId))
            .Select(u => new CommonReportUser(u.UserId, u.Username, u.DisplayName ?? u.Username, (ServerUserStatus) u.ActiveStatus))
            .ToArray();
    }

    /// <summary>
    /// The devices with their timelines (only the given device's without null).
    /// </summary>
    public async Task<CommonReportDevice[]> GetDevicesAsync(string? environmentId, CancellationToken cancellationToken)
    {
        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        // Environment ids must be unique here, or ToDictionary throws.
        var environments = (await timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(e => e.Environment.EnvironmentId);
        // Timelines without an environment are skipped, and each remaining environment becomes one
        // device. Its name comes from the first timeline, with the environment id as fallback. A
        // timeline is private only when its "private" property is exactly "true".
        return timelines
            .Where(t => t.EnvironmentId != null && (environmentId == null || t.EnvironmentId == environmentId))
            .GroupBy(t => t.EnvironmentId)
            .Select(g => new CommonReportDevice(
                g.First().GetDeviceDisplayName(environments.GetValueOrDefault(g.Key)) ?? g.Key,
                g.Select(t => new CommonReportTimeline(t.EnvironmentId, t.Schema.Type.Name, new UserIdentity(t.OwnerId),
                    t.Properties.Any(p => p.Name == "private" && p.Value == "true"))).ToArray()))
            .ToArray();
    }
}
