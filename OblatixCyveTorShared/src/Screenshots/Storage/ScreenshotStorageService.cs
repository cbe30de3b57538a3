/*
 * Builds the file paths of screenshots and their thumbnails from the current settings: the base
 * folder, then the user's id, then the storage id, then the file name that CaptureFile derives
 * from its own fields.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage;

/// <summary>
/// Where screenshots lie: {screenshots.dir, or screenshots in the data folder}/{userId}/{storageId}.
/// </summary>
public class ScreenshotStorageService(GlobalAppSettings appSettings)
{
    /// <summary>
    /// The settings snapshot is taken on every call, not cached. For example, user 7 with storage
    /// "abc" gives {base}/7/abc.
    /// </summary>
    public string GetFolder(int userId, string storageId) =>
        Path.Combine(appSettings.GetSnapshot().GetScreenshotsSettings().Dir ?? Path.Combine(HostEnvironment.DataFolder, "screenshots"), userId.ToString(), storageId);

    public CaptureFile CreateCaptureFile(int userId, string storageId, DateTimeOffset time, int? width, int? height, long size, bool applicationChanged, string extension) =>
        new(userId, storageId, time, width, height, size, applicationChanged, extension);

    public string GetPath(CaptureFile captureFile) => Path.Combine(GetFolder(captureFile.UserId, captureFile.StorageId), captureFile.FileName);

    public string GetThumbnailPath(CaptureFile captureFile) => Path.Combine(GetFolder(captureFile.UserId, captureFile.StorageId), captureFile.ThumbnailFileName);
}
