using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The days From..To of the users whose timelines Filter picks (all when none); tag timelines do
/// not count as work.
/// </summary>
public record DayWorkSummaryQuery(DateOnly From, DateOnly To, Func<Timeline, bool>? Filter = null)
{
    public static DayWorkSummaryQuery GroupByUser(DateOnly from, DateOnly to) => new(from, to);
}

/// <summary>
/// A user's day (beginning at the day start shift): the time with activity, times that overlap
/// counted once, the first start and last end in clock time, and whether it is a workday with the
/// hours expected then (workTime.expectedWorkHours, when enabled).
/// </summary>
public record DayWorkSummary(DateOnly Date, TimeSpan ActiveTime, TimeOnlyInterval? DayInterval, bool ShouldBeAtWork, TimeSpan ExpectedWorkTime);

public class DayWorkSummaryReader(ActivityTimeTimelineReader activityTimeTimelineReader, RangeServiceProvider rangeServiceProvider, GlobalAppSettings appSettings)
{
    /// <summary>
    /// Each day of the range for each user with activity in it.
    /// </summary>
    public async Task<IDictionary<int, DayWorkSummary[]>> GetAsync(DayWorkSummaryQuery query, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var (timeZone, dayStartShift, expectedWorkHours) = (snapshot.GetTimeZoneInfoOrLocal(), snapshot.GetDayStartShift(), snapshot.GetWorkTimeExpectedWorkHours());
        var workDays = rangeServiceProvider.Create().GetWorkDays(query.From, query.To).ToHashSet();
        var timelines = await activityTimeTimelineReader.GetAsync(new ActivityTimeTimelineQuery(query.From, query.To,
            t => t.Schema.Type.Name != ChangeLogSchemas.Tag.Type.Name && t.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name && (query.Filter?.Invoke(t) ?? true)), cancellationToken).ConfigureAwait(false);

        return timelines.GroupBy(t => t.OwnerId).ToDictionary(user => user.Key, user =>
        {
            var times = user.SelectMany(t => t.ActivityTimes).Select(a => (Start: ToClock(a.StartTime, timeZone), End: ToClock(a.EndTime, timeZone))).ToArray();
            return query.From.Through(query.To).Select(date =>
            {
                var (dayStart, dayEnd) = (date.StartDateTime(dayStartShift), date.EndDateTime(dayStartShift));
                var merged = Merge(times.Select(t => (Start: t.Start > dayStart ? t.Start : dayStart, End: t.End < dayEnd ? t.End : dayEnd)));
                var shouldBeAtWork = workDays.Contains(date);
                return new DayWorkSummary(date, merged.Aggregate(TimeSpan.Zero, (sum, t) => sum + (t.End - t.Start)),
                    merged.Length == 0 ? null : new TimeOnlyInterval(TimeOnly.FromDateTime(merged[0].Start), TimeOnly.FromDateTime(merged[^1].End)),
                    shouldBeAtWork, shouldBeAtWork && expectedWorkHours.Enabled ? TimeSpan.FromHours(expectedWorkHours.Hours) : TimeSpan.Zero);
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

    private static DateTime ToClock(DateTimeSeconds utcTime, TimeZoneInfo timeZone) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime.DateTime, DateTimeKind.Utc), timeZone);
}
