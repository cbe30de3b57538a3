using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines.Filtering;

/// <summary>
/// A part of the timelines a report is about: those of a team's members (on the member's device
/// when the membership names one), of a user, of a device; what is not given does not narrow.
/// </summary>
public record TimelineFilter(int? TeamId, int? UserId, string? EnvironmentId);

/// <summary>
/// Which timelines a report reads: those the current user may use for the operation that match
/// any of the filters (all when there are none); with excludeExternalSources, but timelines
/// that plug-ins keep for outside services.
/// </summary>
public class TimelineFilterFactory(ITimelineService timelineService, TimelineServiceHelper timelineServiceHelper, TeamDatabase teamDatabase)
{
    public async Task<Func<Timeline, bool>> CreateAsync(Operation operation, IReadOnlySet<TimelineFilter>? filters, bool excludeExternalSources = false, CancellationToken cancellationToken = default)
    {
        var allowed = (await timelineServiceHelper.GetAuthorizedTimelinesAsync(await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false), operation, cancellationToken)
            .ConfigureAwait(false)).Select(t => t.TimelineKey).ToHashSet();
        var teams = filters?.Any(f => f.TeamId != null) == true ? (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(t => t.TeamId) : [];

        bool Matches(TimelineFilter filter, Timeline timeline) =>
            (filter.TeamId == null || teams.TryGetValue(filter.TeamId.Value, out var team)
                && team.Members.Any(m => m.UserId == timeline.OwnerId && (m.EnvironmentId == null || m.EnvironmentId == timeline.EnvironmentId)))
            && (filter.UserId == null || filter.UserId == timeline.OwnerId)
            && (filter.EnvironmentId == null || filter.EnvironmentId == timeline.EnvironmentId);

        return timeline => allowed.Contains(timeline.TimelineKey)
                           && (filters == null || filters.Count == 0 || filters.Any(f => Matches(f, timeline)))
                           && !(excludeExternalSources && timeline.Source != null);
    }
}

public static class TimelineFilterUiFactory
{
    /// <summary>
    /// The filters of a report page: each chosen user (in the team, when one is chosen), else the
    /// team; none when neither is chosen.
    /// </summary>
    public static IReadOnlySet<TimelineFilter>? CreateTimelineFilters(int? teamId, string[]? userIds) =>
        userIds is { Length: > 0 } ? userIds.Select(u => new TimelineFilter(teamId, int.Parse(u), null)).ToHashSet()
        : teamId != null ? new HashSet<TimelineFilter> { new(teamId, null, null) }
        : null;
}
