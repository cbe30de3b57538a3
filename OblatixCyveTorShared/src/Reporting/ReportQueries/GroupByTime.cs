using System.ComponentModel.DataAnnotations;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

/// <summary>
/// The periods a report's rows stand for.
/// </summary>
public enum GroupByTime
{
    Day,
    Week,
    Month,
    Year
}

public static class GroupByTimeExtensions
{
    /// <summary>
    /// The periods that from..to falls in, each cut to from..to (weeks starting on firstDayOfWeek);
    /// with daysOfWeek, days on other days of the week are left out.
    /// </summary>
    public static IEnumerable<(DateOnly From, DateOnly To)> GetPeriods(this GroupByTime groupByTime, DateOnly from, DateOnly to, DayOfWeek firstDayOfWeek,
        IReadOnlySet<DayOfWeek>? daysOfWeek) =>
        from.Through(to).Where(d => groupByTime != GroupByTime.Day || daysOfWeek?.Contains(d.DayOfWeek) != false)
            .GroupBy(d => groupByTime switch
            {
                GroupByTime.Day => d,
                GroupByTime.Week => d.WeekStart(firstDayOfWeek),
                GroupByTime.Month => d.MonthStart(),
                GroupByTime.Year => new DateOnly(d.Year, 1, 1),
                _ => throw new ValidationException($"Invalid grouping: {groupByTime}")
            })
            .Select(g => (g.First(), g.Last()));
}
