using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// What the team reports share: which timelines a report on a team or users reads.
/// </summary>
public class AnalyticsService(ITimelineService timelineService, TimelineFilterFactory timelineFilterFactory)
{
    /// <summary>
    /// Active time is read from the timelines of applications and the like, not from tags.
    /// </summary>
    public ReportGroupType[] GetActiveTimeReportGroupTypes() => [ReportGroupType.MainGroup];

    /// <summary>
    /// The timelines of the team's members or of the users (everyone's when neither is given)
    /// that the current user may see reports of, of the kinds of group: tags for Tag, the others
    /// for MainGroup and Application. A shared report (Shared) reads the tag timelines of the
    /// users (everyone's when none are given) whoever asks: its link is what lets one see it.
    /// </summary>
    public async Task<CommonReportQuery> CreateReportQueryAsync(ReportGroupType[] groupTypes, int? teamId, string[]? userIds, CancellationToken cancellationToken)
    {
        var filter = groupTypes.Contains(ReportGroupType.Shared)
            ? t => userIds == null || userIds.Contains(t.OwnerId.ToString())
            : await timelineFilterFactory.CreateAsync(Operation.ViewReports, TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        return new CommonReportQuery((await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => filter(t) && groupTypes.Any(g => IsOfGroupType(t, g))).ToArray());
    }

    /// <summary>
    /// The days of a report's filter, "1,2,3" (0 is Sunday) or their names; none when not given.
    /// </summary>
    public static DayOfWeek[]? ParseDaysOfWeek(string? daysOfWeek) =>
        string.IsNullOrWhiteSpace(daysOfWeek) ? null
            : daysOfWeek.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(d => Enum.Parse<DayOfWeek>(d, true)).Distinct().ToArray();

    /// <summary>
    /// The hours of a report's filter, "8-17" or "8,17" (from the start of the first hour to the
    /// start of the second); the whole day when not given.
    /// </summary>
    public static TimeOnlyHoursInterval ParseHoursOfDays(string? hoursOfDay) => ParseHoursOfDay(hoursOfDay) ?? new TimeOnlyHoursInterval(new TimeOnlyHours(0), new TimeOnlyHours(24));

    /// <summary>
    /// The same, none when not given.
    /// </summary>
    public static TimeOnlyHoursInterval? ParseHoursOfDay(string? hoursOfDay)
    {
        var hours = hoursOfDay?.Split(['-', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToArray();
        return hours is { Length: 2 } ? new TimeOnlyHoursInterval(new TimeOnlyHours(hours[0]), new TimeOnlyHours(hours[1])) : null;
    }

    public GetLastActiveTimeQuery CreateGetLastActiveTimeQuery(GroupByUnit groupBy, CommonReportQuery query) => new(groupBy, query);

    private static bool IsOfGroupType(Timeline timeline, ReportGroupType groupType) => groupType switch
    {
        ReportGroupType.Tag or ReportGroupType.Shared => timeline.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name,
        _ => timeline.Schema.Type.Name != ChangeLogSchemas.Tag.Type.Name && timeline.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name
    };
}
