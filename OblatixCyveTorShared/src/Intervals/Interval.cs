using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Intervals;

/// <summary>
/// The days from Start to End, both included.
/// </summary>
public record Interval(DateOnly Start, DateOnly End)
{
    public static Interval Create(DateOnly start, DateOnly end) => end < start ? throw new ArgumentException("The end is before the start.") : new(start, end);
}

public static class IntervalExtensions
{
    /// <summary>
    /// The working days of the interval: not weekend days (unless extra working days) and not
    /// work-free days.
    /// </summary>
    public static int WorkDays(this Interval interval, HashSet<DateOnly> workFreeDays, HashSet<DateOnly> additionalWorkDays) =>
        Enumerable.Range(0, interval.End.DayNumber - interval.Start.DayNumber + 1).Select(interval.Start.AddDays)
            .Count(d => (!d.IsWeekend() || additionalWorkDays.Contains(d)) && !workFreeDays.Contains(d));
}
