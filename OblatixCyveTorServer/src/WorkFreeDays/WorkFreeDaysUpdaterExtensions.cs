/*
 * Writes the work-free day settings through the settings updater, each extension under its own
 * fixed workFreeDays key.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public static class WorkFreeDaysUpdaterExtensions
{
    public static void SetWorkFreeDays(this IGlobalAppSettingsUpdater updater, WorkDayWithName[] days) => updater.Update("workFreeDays.days", days);

    /// <summary>
    /// A null country code or name is passed to Update as null, the same call that Delete makes to
    /// remove a key.
    /// </summary>
    public static void SetWorkFreeDaysCountryCode(this IGlobalAppSettingsUpdater updater, string? countryCode) => updater.Update("workFreeDays.countryCode", countryCode);

    public static void SetWorkFreeDaysCountryName(this IGlobalAppSettingsUpdater updater, string? countryName) => updater.Update("workFreeDays.countryName", countryName);

    public static void SetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsUpdater updater, int[] years) => updater.Update("workFreeDays.manualEntryYears", years);
}
