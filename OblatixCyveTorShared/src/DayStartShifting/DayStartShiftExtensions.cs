using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.DayStartShifting;

public static class DayStartShiftExtensions
{
    /// <summary>
    /// The setting dayStartShift (such as "04:00"); midnight unless set.
    /// </summary>
    public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => new(snapshot.Get<TimeSpan?>("dayStartShift") ?? TimeSpan.Zero);

    public static DateTime RealDayStartTime(this DateOnly date, DayStartShift dayStartShift) => date.ToDateTime(TimeOnly.MinValue) + dayStartShift.Shift;

    /// <summary>
    /// Where the next day starts.
    /// </summary>
    public static DateTime RealDayEndTime(this DateOnly date, DayStartShift dayStartShift) => date.AddDays(1).RealDayStartTime(dayStartShift);
}
