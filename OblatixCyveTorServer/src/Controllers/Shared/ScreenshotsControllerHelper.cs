/*
 * Serves three screenshot requests (listing, image file, thumbnail generation) through one shared
 * check in GetDocumentAsync. That check requires screenshots to be enabled, the environment to
 * have an owner, and read access to that owner's timeline, then loads the screenshots document.
 * Listings and thumbnails look up capture files by the document's storage id; image requests join
 * the file name to the storage folder. Each call returns a ScreenshotHelperResult that either
 * carries an error with its status, or only the parts its request fills in.
 */
using System.Globalization;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using SkiaSharp;

namespace Oblatix.CyveTor.Server.Controllers.Shared;

/// <summary>
/// A device's screenshots for the current user, who must be able to read the device owner's
/// timelines. Errors come back in the result with the HTTP status they stand for. A screenshot's
/// URL is its file name; its thumbnail is made on request.
/// </summary>
public class ScreenshotsControllerHelper(GlobalAppSettings globalAppSettings, TimelineEnvironmentDatabase timelineEnvironmentDatabase, TimelineServiceHelper timelineServiceHelper,
    ScreenshotsDatabase screenshotsDatabase, ScreenshotStorageService screenshotStorageService, ScreenshotCaptureFileService screenshotCaptureFileService)
{
    private const int ThumbnailWidth = 320;

    /// <summary>
    /// The screenshots from..to (clock times of the screenshots' offsets); with updatedAfter (the
    /// timestamp an earlier call gave) only those taken later. The timestamp is the newest
    /// screenshot's time in UTC milliseconds.
    /// </summary>
    public async Task<ScreenshotHelperResult> GetScreenshots(DateTimeOffset? from, DateTimeOffset? to, string environmentId, string? updatedAfter, CancellationToken cancellationToken)
    {
        var (error, userId, document) = await GetDocumentAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (error != null || document == null)
        {
            // Also reached without an error when no screenshots document is stored; then the
            // caller gets an empty list, not an error. Either way the document is named after the
            // environment and the caller's timestamp is echoed back, so polling keeps its
            // position.
            return new ScreenshotHelperResult(error, new ScreenshotsDocument(environmentId, environmentId), (updatedAfter ?? "", []), null);
        }

        // Missing bounds become the widest range. DateTime drops the offsets, so the range
        // compares clock times. A null file list becomes empty.
        var files = await screenshotCaptureFileService.GetScreenshotsInRangeAsync(userId, document.StorageId, from?.DateTime ?? DateTime.MinValue, to?.DateTime ?? DateTime.MaxValue,
            CaptureFileOrder.DateAsc, cancellationToken).ConfigureAwait(false) ?? [];
        // A timestamp that does not parse as an integer, including null or empty, is ignored and
        // the whole range is returned.
        if (long.TryParse(updatedAfter, NumberStyles.Integer, CultureInfo.InvariantCulture, out var after))
        {
            // Strictly later, so the screenshot at the previous timestamp is not sent twice: after
            // = 1000 keeps 1001 but drops 1000.
            files = files.Where(f => f.Time.ToUnixTimeMilliseconds() > after).ToArray();
        }

        // With nothing new, the old timestamp comes back unchanged, so the next call asks from the
        // same point.
        var timestamp = files.Length > 0 ? files.Max(f => f.Time.ToUnixTimeMilliseconds()).ToString(CultureInfo.InvariantCulture) : updatedAfter ?? "";
        return new ScreenshotHelperResult(null, document, (timestamp, files.Select(CreateDiff).ToArray()), null);
    }

    /// <summary>
    /// The image of a screenshot or of its thumbnail, by file name.
    /// </summary>
    public async Task<ScreenshotHelperResult> GetImageStream(string environmentId, string fileName, CancellationToken cancellationToken)
    {
        var (error, userId, document) = await GetDocumentAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (error != null)
        {
            return new ScreenshotHelperResult(error, null, null, null);
        }

        // Without a stored document, the environment id is used as the storage folder name.
        var path = Path.Combine(screenshotStorageService.GetFolder(userId, document?.StorageId ?? environmentId), fileName);
        // A name that does not parse as a capture file name and a file that is not in the folder
        // both answer 404.
        if (!CaptureFileHelper.TryParseFileName(fileName, out _, out _, out _, out _, out _, out _, out _) || !File.Exists(path))
        {
            return new ScreenshotHelperResult(new ScreenshotHelperError("Image not found.", 404), document, null, null);
        }

        // The opened stream goes to the caller, who must dispose of it.
        return new ScreenshotHelperResult(null, document, null, File.OpenRead(path));
    }

    /// <summary>
    /// Makes the thumbnail (a JPEG 320 pixels wide) of the screenshot taken at the time.
    /// </summary>
    public async Task<ScreenshotHelperResult> GenerateThumbnail(string environmentId, DateTimeOffset time, CancellationToken cancellationToken)
    {
        var (error, userId, document) = await GetDocumentAsync(environmentId, cancellationToken).ConfigureAwait(false);
        // Searches the single instant time..time. With no document the lookup is skipped, and the
        // request ends in the error or not-found branch.
        var files = document == null ? null
            : await screenshotCaptureFileService.GetScreenshotsInRangeAsync(userId, document.StorageId, time.DateTime, time.DateTime, CaptureFileOrder.DateAsc, cancellationToken).ConfigureAwait(false);
        // DateTimeOffset equality compares UTC instants, so the offset may differ but the moment
        // must match exactly.
        var file = files?.FirstOrDefault(f => f.Time == time);
        if (error != null || file == null)
        {
            return new ScreenshotHelperResult(error ?? new ScreenshotHelperError("Screenshot not found.", 404), document, null, null);
        }

        // The bitmap is disposed when this block ends, after the thumbnail has been written.
        using (var bitmap = SKBitmap.Decode(screenshotStorageService.GetPath(file)))
        {
            if (bitmap == null)
            {
                return new ScreenshotHelperResult(new ScreenshotHelperError("The screenshot is not an image.", 400), document, null, null);
            }

            // Never upscales: an image 200 pixels wide keeps its width of 200.
            var width = Math.Min(ThumbnailWidth, bitmap.Width);
            // Height keeps the aspect ratio by integer division and is at least 1. For example,
            // 1920x1080 gives 320x180, and 2000x3 gives 320x1.
            using var thumbnail = bitmap.Resize(new SKImageInfo(width, Math.Max(1, bitmap.Height * width / bitmap.Width)), new SKSamplingOptions(SKFilterMode.Linear));
            // File.Create overwrites any existing thumbnail. The file's existence is what makes
            // CreateDiff report a thumbnail name.
            using var output = File.Create(screenshotStorageService.GetThumbnailPath(file));
            thumbnail.Encode(output, SKEncodedImageFormat.Jpeg, 80);
        }

        // No timestamp is set; the result holds only this screenshot's entry, which now includes
        // its thumbnail name.
        return new ScreenshotHelperResult(null, document, (null, [CreateDiff(file)]), null);
    }

    /// <summary>
    /// The user id is 0 when the check fails before the owner is known. On the 403 it is the
    /// owner's id, with a null document.
    /// </summary>
    private async Task<(ScreenshotHelperError? Error, int UserId, ScreenshotsDocument? Document)> GetDocumentAsync(string environmentId, CancellationToken cancellationToken)
    {
        if (!globalAppSettings.GetSnapshot().GetScreenshotsSettings().Enabled)
        {
            return (new ScreenshotHelperError("Screenshots disabled.", 400), 0, null);
        }

        var environment = await timelineEnvironmentDatabase.GetAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (environment?.OwnerId == null)
        {
            return (new ScreenshotHelperError("Environment not found.", 404), 0, null);
        }

        var userId = environment.OwnerId.Value;
        // Read access is checked against the owner's timeline for this device and environment.
        if (!await timelineServiceHelper.HasAccessToTimelineAsync(userId, environment.DeviceDisplayName, environmentId, TimelineAccessType.Read, cancellationToken).ConfigureAwait(false))
        {
            return (new ScreenshotHelperError("No access to the device's screenshots.", 403), userId, null);
        }

        return (null, userId, await screenshotsDatabase.GetAsync(userId.ToString(CultureInfo.InvariantCulture), environmentId, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// The thumbnail name is given only while the thumbnail file exists on disk, so a listing
    /// reports none until one has been written.
    /// </summary>
    private ScreenshotListUpdateDiff CreateDiff(CaptureFile file) =>
        new(new ScreenshotListUpdateKey(file.Time, file.Width, file.Height, file.ApplicationChanged), file.FileName,
            File.Exists(screenshotStorageService.GetThumbnailPath(file)) ? file.ThumbnailFileName : null);
}

/// <summary>
/// Updates holds the new timestamp (null from GenerateThumbnail) and the entries. ImageStream is
/// set only by GetImageStream.
/// </summary>
public record ScreenshotHelperResult(ScreenshotHelperError? Error, ScreenshotsDocument? Document, (string? Timestamp, ScreenshotListUpdateDiff[] Screenshots)? Updates, Stream? ImageStream);

public record ScreenshotHelperError(string? ErrorMessage, int? StatusCode);

public record ScreenshotListUpdateDiff(ScreenshotListUpdateKey? Key, string ScreenshotFileUrl, string? ThumbnailUrl);

public record ScreenshotListUpdateKey(DateTimeOffset Time, int? Width, int? Height, bool ApplicationChanged);
