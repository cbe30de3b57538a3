using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// Whether devices send screenshots, the folder they are kept in (the data folder's unless set),
/// a size limit, for how many days they are kept, and whether an administrator set them up.
/// </summary>
public record ScreenshotsSettings(bool Enabled, string? Dir, long? MaxSizeMegabytes, int? KeepDays, bool Configured);

public static class ScreenshotsSettingsExtensions
{
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return new ScreenshotsSettings(
            snapshot.Get<bool?>("screenshots.enabled") ?? false,
            snapshot.Get<string?>("screenshots.dir"),
            snapshot.Get<long?>("screenshots.maxSizeMegabytes"),
            snapshot.Get<int?>("screenshots.keepDays"),
            snapshot.Get<bool?>("screenshots.configured") ?? false);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        updater.SetScreenshotsEnabled(settings.Enabled);
        updater.Update("screenshots.dir", settings.Dir);
        updater.Update("screenshots.maxSizeMegabytes", settings.MaxSizeMegabytes);
        updater.Update("screenshots.keepDays", settings.KeepDays);
        updater.Update("screenshots.configured", settings.Configured);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled) => updater.Update("screenshots.enabled", enabled);
}
