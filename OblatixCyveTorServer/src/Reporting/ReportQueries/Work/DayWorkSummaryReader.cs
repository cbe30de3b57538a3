using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The days From..To of the users whose timelines Filter picks (all when none), counting only
/// the activity within HoursOfDay when given; tag timelines do not count as work.
/// </summary>
public record DayWorkSummaryQuery(DateOnly From, DateOnly To, Func<Timeline, bool>? Filter = null, TimeOnlyHoursInterval? HoursOfDay = null)
{
    public static DayWorkSummaryQuery GroupByUser(DateOnly from, DateOnly to) => new(from, to);
}

/// <summary>
/// A user's day (beginning at the day start shift): the time with activity, times that overlap
/// counted once; the first start and last end in clock time, the time between them (WorkTime) and
/// the part of it without activity (AwayTime); whether it is a workday without leave, with the
/// hours expected then (the user's own or workTime.expectedWorkHours, when enabled); the times with
/// activity (ActiveTimes); the approved
/// leave on it; and, with required presence enabled, whether the day started after its start or
/// ended before its end, and whether more than the expected hours were worked.
/// </summary>
public record DayWorkSummary(DateOnly Date, TimeSpanSeconds ActiveTime, DayInterval? DayInterval, TimeSpanSeconds WorkTime, TimeSpanSeconds AwayTime, bool ShouldBeAtWork,
    TimeSpanSeconds ExpectedWorkTime, LeaveType? LeaveType, bool ArrivedLate, bool LeftEarly, bool OvertimeViolation, DayInterval[] ActiveTimes);

public record DayInterval(TimeOnlySeconds Start, TimeOnlySeconds End);

public class DayWorkSummaryReader(ActivityTimeTimelineReader activityTimeTimelineReader, RangeServiceProvider rangeServiceProvider, GlobalAppSettings appSettings,
    LeaveDatabase leaveDatabase, LeaveTypeDatabase leaveTypeDatabase)
{
    /// <summary>
    /// Each day of the range for each user with activity.
    /// </summary>
    public async Task<IDictionary<int, DayWorkSummary[]>> GetAsync(DayWorkSummaryQuery query, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var (timeZone, dayStartShift, expectedWorkHours) = (snapshot.GetTimeZoneInfoOrLocal(), snapshot.GetDayStartShift(), snapshot.GetWorkTimeExpectedWorkHours());
        var (requiredPresence, presenceByUser, hoursByUser) = (snapshot.GetWorkTimeRequiredPresence(), CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(snapshot),
            CustomWorkTimeSettingsHelper.GetExpectedWorkHoursByUser(snapshot));
        var workDays = rangeServiceProvider.Create().GetWorkDays(query.From, query.To).ToHashSet();
        var leaveTypes = (await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(t => t.Id);
        var leaves = (await leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(l => l.ApprovalStatus is null or LeaveApprovalStatus.None or LeaveApprovalStatus.Approved or LeaveApprovalStatus.NotRequired or LeaveApprovalStatus.DeleteRequested).ToArray();
        var timelines = await activityTimeTimelineReader.GetAsync(new ActivityTimeTimelineQuery(query.From, query.To,
            t => t.Schema.Type.Name != ChangeLogSchemas.Tag.Type.Name && t.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name && (query.Filter?.Invoke(t) ?? true)), cancellationToken).ConfigureAwait(false);

        return timelines.GroupBy(t => t.OwnerId).ToDictionary(user => user.Key, user =>
        {
            var times = user.SelectMany(t => t.ActivityTimes).Select(a => (Start: timeZone.ToClock(a.StartTime.DateTime), End: timeZone.ToClock(a.EndTime.DateTime))).ToArray();
            var presence = CustomWorkTimeSettingsHelper.GetRequiredPresenceForUser(user.Key, new RequiredPresence(requiredPresence.StartTimeOfDay, requiredPresence.EndTimeOfDay), presenceByUser);
            var expected = TimeSpan.FromSeconds(CustomWorkTimeSettingsHelper.GetExpectedDurationForUser(user.Key, hoursByUser) ?? (expectedWorkHours.Enabled ? expectedWorkHours.Hours * 3600 : 0));
            return query.From.Through(query.To).Select(date =>
            {
                var (dayStart, dayEnd) = (date.StartDateTime(dayStartShift), date.EndDateTime(dayStartShift));
                if (query.HoursOfDay is { } hours)
                {
                    (dayStart, dayEnd) = (Max(dayStart, date.ToDateTime(TimeOnly.MinValue).AddHours(hours.Start.Hours)), Min(dayEnd, date.ToDateTime(TimeOnly.MinValue).AddHours(hours.End.Hours)));
                }

                var merged = Merge(times.Select(t => (Start: Max(t.Start, dayStart), End: Min(t.End, dayEnd))));
                var leave = leaves.FirstOrDefault(l => l.UserId == user.Key && l.From <= date && date <= l.To);
                var shouldBeAtWork = workDays.Contains(date) && leave == null;
                var active = merged.Aggregate(TimeSpan.Zero, (sum, t) => sum + (t.End - t.Start));
                var interval = merged.Length == 0 ? null : new DayInterval(Seconds(merged[0].Start - date.ToDateTime(TimeOnly.MinValue)), Seconds(merged[^1].End - date.ToDateTime(TimeOnly.MinValue)));
                var work = interval == null ? TimeSpan.Zero : merged[^1].End - merged[0].Start;
                var expectedToday = shouldBeAtWork ? expected : TimeSpan.Zero;
                return new DayWorkSummary(date, active, interval, work, work - active, shouldBeAtWork, expectedToday,
                    leave == null ? null : leaveTypes.GetValueOrDefault(leave.LeaveTypeId),
                    requiredPresence.Enabled && interval != null && interval.Start.TotalSeconds > presence.FromTotalSeconds,
                    requiredPresence.Enabled && interval != null && interval.End.TotalSeconds < presence.ToTotalSeconds,
                    requiredPresence.Enabled && expectedToday > TimeSpan.Zero && work > expectedToday,
                    merged.Select(t => new DayInterval(Seconds(t.Start - date.ToDateTime(TimeOnly.MinValue)), Seconds(t.End - date.ToDateTime(TimeOnly.MinValue)))).ToArray());
            }).ToArray();
        });
    }

    /// <summary>
    /// The times joined where they overlap or touch, the earliest first; empty ones left out.
    /// </summary>
    public static (DateTime Start, DateTime End)[] Merge(IEnumerable<(DateTime Start, DateTime End)> times)
    {
        var merged = new List<(DateTime Start, DateTime End)>();
        foreach (var time in times.Where(t => t.Start < t.End).OrderBy(t => t.Start))
        {
            if (merged.Count > 0 && time.Start <= merged[^1].End)
            {
                merged[^1] = (merged[^1].Start, time.End > merged[^1].End ? time.End : merged[^1].End);
            }
            else
            {
                merged.Add(time);
            }
        }

        return merged.ToArray();
    }

    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

    private static TimeOnlySeconds Seconds(TimeSpan timeOfDay) => new((int)timeOfDay.TotalSeconds);
}
