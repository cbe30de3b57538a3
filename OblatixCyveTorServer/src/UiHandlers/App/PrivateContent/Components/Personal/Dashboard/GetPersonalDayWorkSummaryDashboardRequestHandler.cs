/*
 * Builds the current user's dashboard for the requested date: the day's figures, the month so far
 * against the same stretch of last month, the day's untagged time, a seven-day history and which
 * settings are on. One day work summary query, filtered to the user's timelines, covers from the
 * previous month's first day up to the date, and every per-day figure is then looked up from it by
 * date. Untagged time reads the day's raw activities on the user's tag timelines and on their
 * other, non-auto-tag timelines, and subtracts the overlaps.
 */
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

/// <summary>
/// The current user's dashboard for the date, from their day work summaries and their tags; the
/// empty dashboard when none of their timelines (but tags) has any activity.
/// </summary>
public class GetPersonalDayWorkSummaryDashboardRequestHandler(DayWorkSummaryReader dayWorkSummaryReader, IActivityReader activityReader, ITimelineService timelineService,
    IUserAccessor userAccessor, GlobalAppSettings appSettings) : IRequestHandler<GetPersonalDayWorkSummaryDashboardRequest, GetPersonalDayWorkSummaryDashboardResponse>
{
    /// <summary>
    /// Days in the work history, the requested date included.
    /// </summary>
    private const int HistoryDays = 7;

    public async Task<GetPersonalDayWorkSummaryDashboardResponse> Handle(GetPersonalDayWorkSummaryDashboardRequest request, CancellationToken cancellationToken)
    {
        // One settings snapshot serves both the day start shift and the enabled flags below.
        var (userId, date, snapshot) = (userAccessor.User.UserId, request.Date, appSettings.GetSnapshot());
        var monthStart = new DateOnly(date.Year, date.Month, 1);
        // The start covers both last month's comparison span and the whole history week, so every
        // date summed or listed below falls inside the query.
        var from = new[] { monthStart.AddMonths(-1), date.AddDays(1 - HistoryDays) }.Min();
        // When the query yields no entry for the user, the empty dashboard is returned.
        if (!(await dayWorkSummaryReader.GetAsync(DayWorkSummaryQuery.GroupByUser(from, date) with { Filter = t => t.OwnerId == userId }, cancellationToken).ConfigureAwait(false))
                .TryGetValue(userId, out var days))
        {
            return GetPersonalDayWorkSummaryDashboardResponse.Empty;
        }

        // Relies on one summary per date: a duplicate date makes ToDictionary throw, and a missing
        // date makes the lookups below throw KeyNotFoundException.
        var summaries = days.ToDictionary(s => s.Date);

        var today = summaries[date];
        // Ends last month's span on the same day number, capped at that month's last day; for the
        // 31st after a 30-day month, the day-number date falls on this month's 1st, so the 30th is
        // taken.
        var lastMonthTo = new[] { monthStart.AddMonths(-1).AddDays(date.Day - 1), monthStart.AddDays(-1) }.Min();
        // Each day's time is truncated to whole seconds before the days are added.
        int Sum(DateOnly first, DateOnly last, Func<DayWorkSummary, TimeSpanSeconds> time) => first.Through(last).Sum(d => Seconds(time(summaries[d])));

        // Only timelines the user owns count, matching the summary filter.
        var timelines = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.OwnerId == userId).ToArray();
        // Tag timelines are recognised by their schema type name; having any also turns
        // TagsEnabled on.
        var tagTimelines = timelines.Where(t => t.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name).ToArray();
        // Auto-tag timelines are left out of both lists, so they neither add activity nor cover it
        // as tags.
        var untagged = await GetUntaggedSecondsAsync(timelines.Except(tagTimelines).Where(t => t.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name).ToArray(), tagTimelines, date,
            snapshot.GetDayStartShift(), cancellationToken).ConfigureAwait(false);

        // Tagged seconds are the summary's active seconds minus the untagged seconds, which come
        // from raw activities instead; a null day interval leaves the start and end null.
        return new GetPersonalDayWorkSummaryDashboardResponse(
            new PersonalDashboardTodayModel(date, Seconds(today.ActiveTime), today.DayInterval?.Start.TotalSeconds, today.DayInterval?.End.TotalSeconds, Seconds(today.ExpectedWorkTime)),
            new PersonalDashboardDayWorkSummaryMonthlyComparisonModel(Sum(monthStart, date, s => s.ActiveTime), Sum(monthStart.AddMonths(-1), lastMonthTo, s => s.ActiveTime),
                Sum(monthStart, date, s => s.ExpectedWorkTime), Sum(monthStart.AddMonths(-1), lastMonthTo, s => s.ExpectedWorkTime)),
            new PersonalDashboardUntaggedTimeModel(untagged, Seconds(today.ActiveTime) - untagged),
            new PersonalDashboardWorkHistoryModel(date.AddDays(1 - HistoryDays).Through(date)
                .Select(d => new PersonalDashboardWorkHistoryDayModel(d, Seconds(summaries[d].ActiveTime), Seconds(summaries[d].ExpectedWorkTime))).ToArray()),
            new PersonalDashboardSettingsModel(snapshot.GetWorkTimeExpectedWorkHours().Enabled, snapshot.GetWorkTimeRequiredPresence().Enabled, tagTimelines.Length > 0));
    }

    /// <summary>
    /// The day's time with activity on the timelines that no tag lies on.
    /// </summary>
    private async Task<int> GetUntaggedSecondsAsync(Timeline[] timelines, Timeline[] tagTimelines, DateOnly date, DayStartShift dayStartShift, CancellationToken cancellationToken)
    {
        // The day bounds follow the day start shift, so the day need not begin at midnight.
        var (dayStart, dayEnd) = (date.StartDateTime(dayStartShift), date.EndDateTime(dayStartShift));
        // Reads the given timelines' activities in one batch, clips each to the day bounds and
        // passes the intervals to DayWorkSummaryReader.Merge.
        async Task<(DateTime Start, DateTime End)[]> ReadAsync(Timeline[] read) => DayWorkSummaryReader.Merge(
            (await activityReader.GetBatchAsync(new GetActivitiesQuery.General(read.Select(t => t.TimelineKey).ToArray(), dayStart, dayEnd), cancellationToken).ConfigureAwait(false))
            .Activities.Values.Select(a => (Start: a.StartTime.DateTime > dayStart ? a.StartTime.DateTime : dayStart, End: a.EndTime.DateTime < dayEnd ? a.EndTime.DateTime : dayEnd)));

        // Tag intervals are clipped to the same day bounds, so tags outside the day never count.
        var tags = await ReadAsync(tagTimelines).ConfigureAwait(false);
        // Each activity interval loses its overlap with every tag interval, and a negative overlap
        // counts as zero; activity 9:00–10:00 against tag 9:30–11:00 overlaps 1800 seconds,
        // leaving 1800 untagged.
        return (await ReadAsync(timelines).ConfigureAwait(false))
            .Sum(a => Seconds(a.End - a.Start) - tags.Sum(t => Seconds((t.End < a.End ? t.End : a.End) - (t.Start > a.Start ? t.Start : a.Start)) is var overlap && overlap > 0 ? overlap : 0));
    }

    /// <summary>
    /// Truncates toward zero, dropping fractional seconds.
    /// </summary>
    private static int Seconds(TimeSpan time) => (int)time.TotalSeconds;

    private static int Seconds(TimeSpanSeconds time) => (int)time.Seconds;
}
