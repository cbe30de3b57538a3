namespace Oblatix.CyveTor.Shared.Time;

public static class DateOnlyExtensions
{
    public static bool IsWeekend(this DateOnly date) => date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

    /// <summary>
    /// The days from one to the other, both included.
    /// </summary>
    public static IEnumerable<DateOnly> Through(this DateOnly from, DateOnly to) => Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(from.AddDays);

    /// <summary>
    /// The start and the end of the day that begins dayStartShift after midnight.
    /// </summary>
    public static DateTime StartDateTime(this DateOnly date, TimeSpan dayStartShift) => date.ToDateTime(TimeOnly.MinValue) + dayStartShift;

    public static DateTime EndDateTime(this DateOnly date, TimeSpan dayStartShift) => date.AddDays(1).StartDateTime(dayStartShift);

    /// <summary>
    /// The day (beginning dayStartShift after midnight) a start time lies in; an end time at the
    /// start of a day belongs to the day before.
    /// </summary>
    public static DateOnly AsStartDateOnly(this DateTimeOffset time, TimeSpan dayStartShift) => DateOnly.FromDateTime(time.DateTime - dayStartShift);

    public static DateOnly AsEndDateOnly(this DateTimeOffset time, TimeSpan dayStartShift) => DateOnly.FromDateTime(time.DateTime - dayStartShift - TimeSpan.FromTicks(1));
}
