namespace Oblatix.CyveTor.Shared.Time;

public static class DateOnlyExtensions
{
    public static bool IsWeekend(this DateOnly date) => date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
}
