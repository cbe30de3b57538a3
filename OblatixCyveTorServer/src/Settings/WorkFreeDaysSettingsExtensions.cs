using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The work-free days (workFreeDays.days) and the extra working days (workFreeDays.additionalWorkDays),
/// each by date, and the country and years the work-free days were taken for (set through
/// WorkFreeDaysUpdaterExtensions).
/// </summary>
public static class WorkFreeDaysSettingsExtensions
{
    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetWorkFreeDays(this IGlobalAppSettingsSnapshot snapshot) => GetDays(snapshot, "workFreeDays.days");

    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetAdditionalWorkDays(this IGlobalAppSettingsSnapshot snapshot) => GetDays(snapshot, "workFreeDays.additionalWorkDays");

    public static string? GetWorkFreeDaysCountryCode(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("workFreeDays.countryCode");

    public static string? GetWorkFreeDaysCountryName(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("workFreeDays.countryName");

    public static int[] GetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int[]?>("workFreeDays.manualEntryYears") ?? [];

    private static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetDays(IGlobalAppSettingsSnapshot snapshot, string key)
    {
        return (snapshot.Get<WorkDayWithName[]?>(key) ?? []).OrderBy(d => d.Date).ToDictionary(d => d.Date);
    }
}
