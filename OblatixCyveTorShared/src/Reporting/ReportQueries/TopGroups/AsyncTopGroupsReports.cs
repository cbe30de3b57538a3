using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

/// <summary>
/// The days From..To (beginning DayStartShift after midnight), on DaysOfWeek and in HoursOfDay
/// (all when not given), of the timelines with those publish keys whose groups are of GroupTypes;
/// groups whose name holds Filter (any casing); at most MaxCount groups (all when not given).
/// </summary>
public record AsyncTopGroupsQuery(DateOnly From, DateOnly To, DayOfWeek[]? DaysOfWeek, TimeOnlyHoursInterval? HoursOfDay, int? MaxCount, string? Filter,
    ReportGroupType[] GroupTypes, string[] TimelinePublishKeys, DayStartShift DayStartShift);

public record CommonGroupTotalSeconds(ActivityReportCommonGroup Group, long TotalSeconds);

/// <summary>
/// The groups (an activity's name: the application, document and the like; for tags, the tag
/// combination) with the time of their activities, the longest first. An Application timeline's
/// groups are of type Application, a Tag timeline's Tag, another's MainGroup.
/// </summary>
public class AsyncTopGroupsReports(ITimelineService timelineService, IActivityReader activityReader)
{
    public async IAsyncEnumerable<CommonGroupTotalSeconds> GetAsync(AsyncTopGroupsQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var publishKeys = query.TimelinePublishKeys.ToHashSet();
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => publishKeys.Contains(t.PublishKey) && query.GroupTypes.Contains(GetGroupType(t))).Select(t => t.TimelineKey).ToArray();
        var (from, to) = (query.From.StartDateTime(query.DayStartShift), query.To.EndDateTime(query.DayStartShift));
        var totals = new Dictionary<int, (ActivityReportCommonGroup Group, long Seconds)>();
        await foreach (var activity in activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys, from, to), cancellationToken).ConfigureAwait(false))
        {
            if (activity.Name is not { Length: > 0 } name || (query.Filter != null && !name.Contains(query.Filter, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            var seconds = (activity.StartTime.DateTime < from ? from : activity.StartTime.DateTime)
                .GetHourPieces(activity.EndTime.DateTime > to ? to : activity.EndTime.DateTime, query.DayStartShift, query.DaysOfWeek, query.HoursOfDay)
                .Sum(p => (long)p.Length.TotalSeconds);
            var group = totals.TryGetValue(ActivityReportCommonGroup.GetCommonId(name), out var total) ? total.Group : ActivityReportCommonGroup.Create(GetGroupType(activity.Timeline), name);
            totals[group.CommonId] = (group, total.Seconds + seconds);
        }

        foreach (var (group, seconds) in totals.Values.Where(t => t.Seconds > 0).OrderByDescending(t => t.Seconds).Take(query.MaxCount ?? int.MaxValue))
        {
            yield return new CommonGroupTotalSeconds(group, seconds);
        }
    }

    private static ReportGroupType GetGroupType(Timeline timeline) =>
        timeline.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name ? ReportGroupType.Tag
        : timeline.Schema.Type.Name == ChangeLogSchemas.Application.Type.Name ? ReportGroupType.Application
        : ReportGroupType.MainGroup;
}
