using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// The work-free days (workFreeDays.days) and the extra working days (workFreeDays.additionalWorkDays),
/// each by date, and the country and years the work-free days were taken for.
/// </summary>
public static class WorkFreeDaysSettingsExtensions
{
    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetWorkFreeDays(this IGlobalAppSettingsSnapshot snapshot) => GetDays(snapshot, "workFreeDays.days");

    public static void SetWorkFreeDays(this IGlobalAppSettingsUpdater updater, WorkDayWithName[] days) => updater.Update("workFreeDays.days", days);

    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetAdditionalWorkDays(this IGlobalAppSettingsSnapshot snapshot) => GetDays(snapshot, "workFreeDays.additionalWorkDays");

    public static string? GetWorkFreeDaysCountryCode(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("workFreeDays.countryCode");

    public static void SetWorkFreeDaysCountryCode(this IGlobalAppSettingsUpdater updater, string? countryCode) => updater.Update("workFreeDays.countryCode", countryCode);

    public static string? GetWorkFreeDaysCountryName(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("workFreeDays.countryName");

    public static void SetWorkFreeDaysCountryName(this IGlobalAppSettingsUpdater updater, string? countryName) => updater.Update("workFreeDays.countryName", countryName);

    public static int[] GetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int[]?>("workFreeDays.manualEntryYears") ?? [];

    public static void SetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsUpdater updater, int[] years) => updater.Update("workFreeDays.manualEntryYears", years);

    private static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetDays(IGlobalAppSettingsSnapshot snapshot, string key)
    {
        return (snapshot.Get<WorkDayWithName[]?>(key) ?? []).OrderBy(d => d.Date).ToDictionary(d => d.Date);
    }
}
