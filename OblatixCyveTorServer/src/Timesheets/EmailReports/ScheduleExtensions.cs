using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public static class ScheduleExtensions
{
    /// <summary>
    /// The slot the schedule has after the last one: its first slot after lastScheduledUtc, or,
    /// when later slots have passed too (the server was not running), the latest of them up to
    /// utcNow, so missed slots are sent once. Slots are the time of day, in the time zone, on
    /// every day (daily and weekly: those of the days of the week, every day when none are given),
    /// on the day of each month (monthly) or on the month's day each year (yearly); a day past the
    /// month's end is its last day.
    /// </summary>
    public static DateTime GetNextScheduledUtcTime(this Schedule schedule, DateTime lastScheduledUtc, DateTimeSeconds utcNow, TimeZoneInfo timeZone)
    {
        var after = DateTime.SpecifyKind(lastScheduledUtc, DateTimeKind.Utc);
        var slots = GetSlots(schedule, DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(after, timeZone)), timeZone).SkipWhile(s => s <= after);
        var next = slots.First();
        return slots.Skip(1).TakeWhile(s => s <= utcNow).Append(next).Max();
    }

    private static IEnumerable<DateTime> GetSlots(Schedule schedule, DateOnly from, TimeZoneInfo timeZone)
    {
        for (var date = from; ; date = date.AddDays(1))
        {
            var day = Math.Min(schedule.Day ?? 1, DateTime.DaysInMonth(date.Year, date.Month));
            var isDue = schedule.Frequency switch
            {
                ScheduleFrequency.Monthly => date.Day == day,
                ScheduleFrequency.Yearly => date.Month == Math.Clamp(schedule.Month ?? 1, 1, 12) && date.Day == day,
                _ => schedule.DaysOfWeek is not { Count: > 0 } || schedule.DaysOfWeek.Contains(date.DayOfWeek)
            };
            if (isDue)
            {
                var local = date.ToDateTime(TimeOnly.MinValue) + schedule.TimeOfDay.ToTimeSpan();
                yield return TimeZoneInfo.ConvertTimeToUtc(timeZone.IsInvalidTime(local) ? local.AddHours(1) : local, timeZone);
            }
        }
    }
}
