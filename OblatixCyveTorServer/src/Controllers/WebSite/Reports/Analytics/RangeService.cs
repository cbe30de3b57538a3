using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

/// <summary>
/// The days of a range (both ends included) by kind: weekend days (Saturday and Sunday, unless an
/// extra working day), work-free days, and working days (all others).
/// </summary>
public class RangeService(IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays)
{
    /// <summary>
    /// The seconds from one time of day to another.
    /// </summary>
    public static int GetDuration(int startSeconds, int endSeconds) => endSeconds - startSeconds;

    public DateOnly[] GetAllDays(DateOnly from, DateOnly to) => Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(from.AddDays).ToArray();

    public DateOnly[] GetWeekendDays(DateOnly from, DateOnly to) => GetAllDays(from, to).Where(IsWeekendDay).ToArray();

    /// <summary>
    /// With excludeWeekends, the work-free days that fall on weekend days are left out.
    /// </summary>
    public DateOnly[] GetWorkFreeDays(DateOnly from, DateOnly to, bool excludeWeekends) =>
        GetAllDays(from, to).Where(d => workFreeDays.ContainsKey(d) && !(excludeWeekends && IsWeekendDay(d))).ToArray();

    public DateOnly[] GetWorkDays(DateOnly from, DateOnly to) => GetAllDays(from, to).Where(d => !IsWeekendDay(d) && !workFreeDays.ContainsKey(d)).ToArray();

    private bool IsWeekendDay(DateOnly day) => day.IsWeekend() && !additionalWorkDays.ContainsKey(day);
}
