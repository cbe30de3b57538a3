using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Intervals;

public static class Interval
{
    public static Interval<T> Create<T>(T start, T end) where T : IComparable<T> =>
        end.CompareTo(start) < 0 ? throw new ArgumentException("The end is before the start.") : new(start, end);
}

/// <summary>
/// From Start to End; days include both ends.
/// </summary>
public record Interval<T>(T Start, T End);

public static class IntervalExtensions
{
    /// <summary>
    /// The working days of the interval: not weekend days (unless extra working days) and not
    /// work-free days.
    /// </summary>
    public static int WorkDays(this Interval<DateOnly> interval, HashSet<DateOnly> workFreeDays, HashSet<DateOnly> additionalWorkDays) =>
        interval.Start.Through(interval.End).Count(d => (!d.IsWeekend() || additionalWorkDays.Contains(d)) && !workFreeDays.Contains(d));
}
