/*
 * Reads and writes the day view settings under the global setting key dayView.settings.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public static class DayViewSettingsExtensions
{
    /// <summary>
    /// Null while the user saved none.
    /// </summary>
    public static DayViewSettings? GetDayViewSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DayViewSettings?>("dayView.settings");

    /// <summary>
    /// Uses the same key as GetDayViewSettings; changing one key without the other makes saved
    /// settings unreadable.
    /// </summary>
    public static void SetDayViewSettings(this IGlobalAppSettingsUpdater updater, DayViewSettings settings) => updater.Update("dayView.settings", settings);
}
