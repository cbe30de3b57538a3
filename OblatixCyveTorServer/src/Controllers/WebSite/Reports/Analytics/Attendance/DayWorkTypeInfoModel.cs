using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// What kind of day a date is, and the name of a work-free day.
/// </summary>
public record DayWorkTypeInfoModel(DayWorkType Type, string Name)
{
    /// <summary>
    /// A work-free day wins over a weekend day, and an extra working day makes a weekend day a
    /// working day.
    /// </summary>
    public static DayWorkTypeInfoModel Create(DateOnly date, IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
        bool isWeekend) =>
        workFreeDays.TryGetValue(date, out var workFreeDay) ? new(DayWorkType.WorkFreeDay, workFreeDay.Name)
        : isWeekend && !additionalWorkDays.ContainsKey(date) ? new(DayWorkType.Weekend, "")
        : new(DayWorkType.WorkDay, additionalWorkDays.GetValueOrDefault(date)?.Name ?? "");
}
