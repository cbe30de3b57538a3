namespace Oblatix.CyveTor.Shared.Helpers;

public static class SharedDateTimeHelper
{
    /// <summary>
    /// How much of start..end lies on the date (its midnight to the next).
    /// </summary>
    public static TimeSpan GetDateDuration(DateTime date, DateTime start, DateTime end)
    {
        var dayStart = date.Date;
        var dayEnd = dayStart.AddDays(1);
        var duration = (end < dayEnd ? end : dayEnd) - (start > dayStart ? start : dayStart);
        return duration > TimeSpan.Zero ? duration : TimeSpan.Zero;
    }

    /// <summary>
    /// The date of the time as its own clock shows it.
    /// </summary>
    public static DateOnly ToDateOnly(this DateTimeOffset time) => DateOnly.FromDateTime(time.DateTime);
}
