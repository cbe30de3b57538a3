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

    /// <summary>
    /// The first day of the date's week (weeks starting on firstDayOfWeek) and of its month.
    /// </summary>
    public static DateOnly WeekStart(this DateOnly date, DayOfWeek firstDayOfWeek) => date.AddDays(-(((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7));

    public static DateOnly MonthStart(this DateOnly date) => new(date.Year, date.Month, 1);

    public static DateTime ToDateTime(this DateOnly date) => date.ToDateTime(TimeOnly.MinValue);

    public static DateOnly ToDateOnly(this DateTime dateTime) => DateOnly.FromDateTime(dateTime);

    /// <summary>
    /// start..end split at the starts of days (dayStartShift after midnight), each piece with its
    /// day; pieces that create gives no interval for are left out.
    /// </summary>
    public static IEnumerable<(DateOnly, T)> GetIntervalsByDate<T>(this DateTimeOffset start, DateTimeOffset end, TimeSpan dayStartShift, Func<DateTimeOffset, DateTimeOffset, T?> create)
        where T : class
    {
        for (var pieceStart = start; pieceStart < end;)
        {
            var date = pieceStart.AsStartDateOnly(dayStartShift);
            var dayEnd = new DateTimeOffset(date.EndDateTime(dayStartShift), pieceStart.Offset);
            var pieceEnd = dayEnd < end ? dayEnd : end;
            if (create(pieceStart, pieceEnd) is { } interval)
            {
                yield return (date, interval);
            }

            pieceStart = pieceEnd;
        }
    }
}
