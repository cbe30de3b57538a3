using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshot files of each user's devices: in the screenshots folder (setting
/// screenshots.dir, else "screenshots" in the data folder), one folder "{userId}/{environmentId}"
/// each.
/// </summary>
public class ScreenshotsDiagnosticsService(GlobalAppSettings appSettings)
{
    public Task<ScreenshotsDiagnosticsViewModel[]> GetScreenshotsDiagnosticsAsync(string[] userIds, Func<string, string> deviceName,
        Dictionary<int, ServerUser> users, CancellationToken cancellationToken)
    {
        var diagnostics = userIds.Distinct()
            .Select(userId => new DirectoryInfo(Path.Combine(ScreenshotsFolder(), userId)))
            .Where(userFolder => userFolder.Exists)
            .SelectMany(userFolder => userFolder.GetDirectories().Select(deviceFolder =>
            {
                var files = deviceFolder.GetFiles("*", SearchOption.AllDirectories);
                var user = int.TryParse(userFolder.Name, out var userId) ? users.GetValueOrDefault(userId) : null;
                return new ScreenshotsDiagnosticsViewModel(deviceFolder.Name, userFolder.Name, user?.Username, deviceName(deviceFolder.Name),
                    files.Length, files.Sum(f => f.Length));
            }))
            .ToArray();
        return Task.FromResult(diagnostics);
    }

    /// <summary>
    /// Every user's screenshots of the device.
    /// </summary>
    public Task DeleteScreenshotsAsync(string databaseId, CancellationToken cancellationToken)
    {
        var screenshotsFolder = new DirectoryInfo(ScreenshotsFolder());
        foreach (var userFolder in screenshotsFolder.Exists ? screenshotsFolder.GetDirectories() : [])
        {
            DeleteDeviceFolder(userFolder.FullName, databaseId);
        }

        return Task.CompletedTask;
    }

    public Task DeleteScreenshotsAsync(string userId, string databaseId, CancellationToken cancellationToken)
    {
        if (IsFolderName(userId))
        {
            DeleteDeviceFolder(Path.Combine(ScreenshotsFolder(), userId), databaseId);
        }

        return Task.CompletedTask;
    }

    private string ScreenshotsFolder() => appSettings.GetSnapshot().GetScreenshotsSettings().Dir ?? Path.Combine(HostEnvironment.DataFolder, "screenshots");

    /// <summary>
    /// Only the device's folder right inside the user's folder: an id that names another place
    /// ("", "..", "a/b") deletes nothing.
    /// </summary>
    private static void DeleteDeviceFolder(string userFolder, string? databaseId)
    {
        var folder = Path.Combine(userFolder, databaseId ?? "");
        if (IsFolderName(databaseId) && Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private static bool IsFolderName(string? name) => !string.IsNullOrEmpty(name) && name is not ("." or "..") && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
}

/// <summary>
/// The screenshots of one user's device (DatabaseId is the device's environment id): how many and
/// how many bytes.
/// </summary>
public record ScreenshotsDiagnosticsViewModel(string? DatabaseId, string UserId, string? Username, string DeviceName, int Count, long Size);
