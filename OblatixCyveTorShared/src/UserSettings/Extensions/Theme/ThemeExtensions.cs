/*
 * Reads and writes the UI theme as the global app setting "display.theme"; when the snapshot holds
 * no value, Automatic is returned.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;

public static class ThemeExtensions
{
    public static Themes GetDisplayTheme(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<Themes?>("display.theme") ?? Themes.Automatic;

    public static void SetDisplayTheme(this IGlobalAppSettingsUpdater updater, Themes theme) => updater.Update("display.theme", theme);
}
