namespace Oblatix.CyveTor.Shared.Time;

public static class DateOnlyExtensions
{
    public static bool IsWeekend(this DateOnly date) => date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

    /// <summary>
    /// The days from one to the other, both included.
    /// </summary>
    public static IEnumerable<DateOnly> Through(this DateOnly from, DateOnly to) => Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(from.AddDays);
}
