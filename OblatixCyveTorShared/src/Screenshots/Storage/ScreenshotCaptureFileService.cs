/*
 * Lists a storage folder's screenshots by parsing each file name into a CaptureFile, skipping
 * thumbnails and names that do not parse, then filters them by time and sorts them. Deleting
 * removes a capture's image and its thumbnail. Folder and file paths come from
 * ScreenshotStorageService, and a null userId is treated as 0 both for the lookup and in the
 * results. The methods return completed tasks after doing their work synchronously.
 */
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Events;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage;

/// <summary>
/// The screenshot files of a storage, read from their names.
/// </summary>
public class ScreenshotCaptureFileService(ScreenshotStorageService screenshotStorageService)
{
    /// <summary>
    /// The screenshots taken from..to (clock times of the screenshots' own offsets), or null when
    /// the storage has no folder.
    /// </summary>
    public Task<CaptureFile[]?> GetScreenshotsInRangeAsync(int? userId, string storageId, DateTime from, DateTime to, CaptureFileOrder order, CancellationToken cancellationToken)
    {
        var folder = new DirectoryInfo(screenshotStorageService.GetFolder(userId ?? 0, storageId));
        if (!folder.Exists)
        {
            return Task.FromResult<CaptureFile[]?>(null);
        }

        // Both bounds are inclusive and compare against the capture's clock time without its
        // offset.
        var files = GetAll(folder, userId ?? 0, storageId).Where(f => f.Time.DateTime >= from && f.Time.DateTime <= to);
        // DateDesc gives newest first; any other order sorts ascending.
        return Task.FromResult<CaptureFile[]?>((order == CaptureFileOrder.DateDesc ? files.OrderByDescending(f => f.Time) : files.OrderBy(f => f.Time)).ToArray());
    }

    /// <summary>
    /// Deletes the screenshot and its thumbnail.
    /// </summary>
    public Task DeleteCaptureFileAsync(CaptureFile captureFile, ScreenshotDeleteReason reason, CancellationToken cancellationToken)
    {
        // File.Delete ignores a missing file, so a capture without a thumbnail is still deleted.
        File.Delete(screenshotStorageService.GetPath(captureFile));
        File.Delete(screenshotStorageService.GetThumbnailPath(captureFile));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Files are yielded lazily, one by one, as they are enumerated.
    /// </summary>
    public static IEnumerable<CaptureFile> GetAll(DirectoryInfo folder, int userId, string storageId)
    {
        foreach (var file in folder.GetFiles())
        {
            // Thumbnails share the name pattern and are excluded here.
            if (CaptureFileHelper.TryParseFileName(file.Name, out var time, out var width, out var height, out var size, out var applicationChanged, out var extension, out var thumbnail)
                && !thumbnail)
            {
                yield return new CaptureFile(userId, storageId, time, width, height, size, applicationChanged, extension);
            }
        }
    }
}

public enum CaptureFileOrder
{
    DateAsc,
    DateDesc
}
