using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// The time of the applications of the query's Application timelines by user, day, clock hour and
/// what they are assigned for their user (GroupId, read from the assignment by getGroupId; time
/// without an assignment, or assigned ignore, is left out), with the application's common group id.
/// </summary>
public class UserHourGroupTimeReader(ITimelineService timelineService, IActivityReader activityReader, UserAssignmentsReader userAssignmentsReader, GlobalAppSettings appSettings,
    TimelineFilterFactory timelineFilterFactory)
{
    /// <summary>
    /// The times of a report page: of the chosen users (in the team, when one is chosen), else of
    /// the team, else of everyone, on the timelines the current user may see reports of; with the
    /// filter of those timelines.
    /// </summary>
    public async Task<(UserHourGroupTime<T>[] Times, Func<Timeline, bool> TimelineFilter)> GetReportAsync<T>(DateOnly from, DateOnly to, string[]? userIds, int? teamId,
        string? daysOfWeek, string? hoursOfDay, Func<AssignmentValue, T?> getGroupId, T ignore, CancellationToken cancellationToken)
        where T : struct
    {
        var timelineFilter = await timelineFilterFactory.CreateAsync(Operation.ViewReports, TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), true, cancellationToken)
            .ConfigureAwait(false);
        var times = await GetAsync(new UserHourGroupTimeQuery(from, to, timelineFilter, AnalyticsService.ParseDaysOfWeek(daysOfWeek)?.ToHashSet()!, AnalyticsService.ParseHoursOfDays(hoursOfDay)),
            getGroupId, ignore, cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        return (times, timelineFilter);
    }

    public async IAsyncEnumerable<UserHourGroupTime<T>> GetAsync<T>(UserHourGroupTimeQuery query, Func<AssignmentValue, T?> getGroupId, T ignore,
        [EnumeratorCancellation] CancellationToken cancellationToken)
        where T : struct
    {
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();
        var (from, to) = (query.From.StartDateTime(dayStartShift), query.To.EndDateTime(dayStartShift));
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => t.Schema.Type.Name == ChangeLogSchemas.Application.Type.Name && query.TimelineFilter(t)).Select(t => t.TimelineKey).ToArray();
        var getAssignment = await userAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        var totals = new Dictionary<(int UserId, DateOnly Date, TimeOnlyHours Hour, T GroupId, int CommonGroupId), long>();
        await foreach (var activity in activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys, from, to), cancellationToken).ConfigureAwait(false))
        {
            if (getAssignment(activity.Timeline.OwnerId, activity.Name ?? "") is not { } assignment || getGroupId(assignment) is not { } groupId || groupId.Equals(ignore))
            {
                continue;
            }

            foreach (var (date, hour, length) in (activity.StartTime.DateTime < from ? from : activity.StartTime.DateTime)
                         .GetHourPieces(activity.EndTime.DateTime > to ? to : activity.EndTime.DateTime, dayStartShift, query.DaysOfWeek, query.HoursOfDay))
            {
                var key = (activity.Timeline.OwnerId, date, hour, groupId, ActivityReportCommonGroup.GetCommonId(activity.Name!));
                totals[key] = totals.GetValueOrDefault(key) + (long)length.TotalSeconds;
            }
        }

        foreach (var (key, seconds) in totals)
        {
            yield return new UserHourGroupTime<T>(key.UserId, key.Date, key.Hour, key.GroupId, new TimeSpanSeconds(seconds), key.CommonGroupId);
        }
    }
}
