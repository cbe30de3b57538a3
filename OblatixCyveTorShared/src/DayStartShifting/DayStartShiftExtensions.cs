using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.DayStartShifting;

public static class DayStartShiftExtensions
{
    private const int SecondsPerDay = 24 * 60 * 60;

    /// <summary>
    /// The setting dayStartShift (such as "04:00"); midnight unless set.
    /// </summary>
    public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => new(snapshot.Get<TimeSpan?>("dayStartShift") ?? TimeSpan.Zero);

    public static void SetDayStartShift(this IGlobalAppSettingsUpdater updater, DayStartShift dayStartShift) => updater.Update("dayStartShift", dayStartShift.Shift);

    /// <summary>
    /// A time of day as seconds since the (shifted) start of the day: with the day starting at
    /// 04:00, 09:00 gives 5 hours and 02:00 gives 22 hours.
    /// </summary>
    public static int StartTimeSpanToSecondsWithDayStartShift(this TimeSpan timeOfDay, DayStartShift dayStartShift)
    {
        var seconds = (int)(timeOfDay - dayStartShift.Shift).TotalSeconds;
        return seconds < 0 ? seconds + SecondsPerDay : seconds;
    }

    /// <summary>
    /// As the start, except that the start of the next day is the end of this one (24 hours, not 0).
    /// </summary>
    public static int EndTimeSpanToSecondsWithDayStartShift(this TimeSpan timeOfDay, DayStartShift dayStartShift)
    {
        var seconds = (int)(timeOfDay - dayStartShift.Shift).TotalSeconds;
        return seconds <= 0 ? seconds + SecondsPerDay : seconds;
    }

    public static DateTime RealDayStartTime(this DateOnly date, DayStartShift dayStartShift) => date.ToDateTime(TimeOnly.MinValue) + dayStartShift.Shift;

    /// <summary>
    /// Where the next day starts.
    /// </summary>
    public static DateTime RealDayEndTime(this DateOnly date, DayStartShift dayStartShift) => date.AddDays(1).RealDayStartTime(dayStartShift);
}
