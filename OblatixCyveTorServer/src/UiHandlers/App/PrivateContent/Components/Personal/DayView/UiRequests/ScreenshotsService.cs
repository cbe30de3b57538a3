/*
 * Serves day-view screenshot requests: deleting one screenshot named by its image URL, deleting
 * every screenshot inside time selections across several timelines, listing a day's screenshots
 * and generating thumbnails. The two delete paths first check the global screenshot setting. They
 * then resolve the owning user id and the storage id from the screenshot database and pass capture
 * files to the capture file service. The list and thumbnail paths leave the fetch to a delegate
 * supplied by the caller. A reported error with a status code becomes an exception through
 * CreateResultException, and each returned update diff is mapped to a TimelineScreenshotModel. The
 * class keeps no mutable state beyond its injected services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.Shared;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Events;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class ScreenshotsService
    {
        private readonly ScreenshotsDatabase _screenshotsDatabase;
        private readonly ScreenshotStorageService _screenshotStorageService;
        private readonly ScreenshotCaptureFileService _screenshotCaptureFileService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly ITimelineService _timelineService;
        private readonly TimelineHandlerHelper _timelineHandlerHelper;
        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly IUserAccessor _userAccessor;

        public ScreenshotsService(ScreenshotsDatabase screenshotsDatabase, ScreenshotStorageService screenshotStorageService, ScreenshotCaptureFileService screenshotCaptureFileService, GlobalAppSettings globalAppSettings, TimelineEnvironmentDatabase timelineEnvironmentDatabase, ITimelineService timelineService, TimelineHandlerHelper timelineHandlerHelper, TimelineServiceHelper timelineServiceHelper, IUserAccessor userAccessor)
        {
            _screenshotsDatabase = screenshotsDatabase;
            _screenshotStorageService = screenshotStorageService;
            _screenshotCaptureFileService = screenshotCaptureFileService;
            _globalAppSettings = globalAppSettings;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _timelineService = timelineService;
            _timelineHandlerHelper = timelineHandlerHelper;
            _timelineServiceHelper = timelineServiceHelper;
            _userAccessor = userAccessor;
        }

        /// <summary>
        /// Checks run in a fixed order: screenshots enabled, environment with an owner, ManageAll
        /// access, screenshot document, parseable name. Each failure throws before anything is
        /// deleted, and the deletion targets the environment owner's storage rather than the
        /// caller's.
        /// </summary>
        public async Task DeleteScreenshot(DeleteThumbnailViewModel requestData, CancellationToken cancellationToken)
        {
            var screenshotSettings = _globalAppSettings.GetSnapshot().GetScreenshotsSettings();
            if (!screenshotSettings.Enabled)
            {
                throw new ValidationException("Screenshots disabled.");
            }

            var environment = await _timelineEnvironmentDatabase.GetAsync(requestData.EnvironmentId, cancellationToken).ConfigureAwait(false);
            // A missing environment and an environment without an owner both end here with the
            // same exception.
            if (environment?.OwnerId == null)
            {
                throw new InvalidOperationException("Environment owner not found.");
            }

            var userId = environment.OwnerId.Value;
            // Access is checked for the owner's timeline, identified by owner id, device display
            // name and environment id, and requires ManageAll even when the caller is the owner.
            if (!await _timelineServiceHelper.HasAccessToTimelineAsync(userId, environment.DeviceDisplayName, environment.Environment.EnvironmentId, TimelineAccessType.ManageAll, cancellationToken).ConfigureAwait(false))
            {
                throw new SecurityException("Access denied.");
            }

            var screenshotDocument = await _screenshotsDatabase.GetAsync(userId.ToString(), environment.Environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
            if (screenshotDocument == null)
            {
                throw new NotFoundException("Screenshot document not found.");
            }

            // Drops any query string so only the path is parsed, e.g. "a/b/shot.png?v=2" becomes
            // "a/b/shot.png".
            var screenshotParam = requestData.Image.Split('?')[0];
            // The capture file is rebuilt from values encoded in the file name, plus the owner id
            // and the document's storage id; null means the name did not parse.
            var screenshot = ParseScreenshotFromParameters(screenshotParam, userId, screenshotDocument.StorageId);
            if (screenshot == null)
            {
                throw new ValidationException($"Failed to parse screenshot name '{requestData.Image} or {screenshotParam}'");
            }

            await _screenshotCaptureFileService.DeleteCaptureFileAsync(screenshot, ScreenshotDeleteReason.UserInitiated, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Keys are handled one after another. A missing timeline or screenshot document throws at
        /// that key, and deletions already made for earlier keys stay in place.
        /// </summary>
        public async Task DeleteScreenshotsInRange(Interval<long>[] selections, string[] timelineKeys, CancellationToken cancellationToken)
        {
            var screenshotSettings = _globalAppSettings.GetSnapshot().GetScreenshotsSettings();
            if (!screenshotSettings.Enabled)
            {
                throw new ValidationException("Screenshots disabled.");
            }

            if (timelineKeys == null)
                throw new ArgumentNullException("timelineKeys");

            foreach (var timelineKey in timelineKeys)
            {
                var timeline = await _timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
                if (timeline == null)
                {
                    throw new NotFoundException("Timeline " + timelineKey + " not found");
                }

                // The required access depends on ownership: a caller who owns the timeline needs
                // only Edit, anyone else needs ManageAll. For example, with owner 7 and caller 7
                // the check uses Edit, and with caller 9 it uses ManageAll.
                GetTimelineResult result = await _timelineHandlerHelper.GetTimelineAsync(timeline, timeline.OwnerId != _userAccessor.User.UserId ? TimelineAccessType.ManageAll : TimelineAccessType.Edit, IncludeTimelineSourceType.WithPublicChangeLog, cancellationToken).ConfigureAwait(false);
                int userId = result.Owner.UserId;
                // The environment id passed here is null when the result carries no
                // TimelineEnvironment.
                var screenshotDocument = await _screenshotsDatabase.GetAsync(userId.ToString(), result.TimelineEnvironment?.Environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
                if (screenshotDocument == null)
                {
                    throw new NotFoundException("Screenshot document not found.");
                }

                // The same selections are applied to every timeline in the list.
                await DeleteScreenshotsAsync(userId, screenshotDocument.StorageId, selections, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The delegate receives fromTime, toTime, environmentId and updatedAfterTimestamp in that
        /// order, and its result is turned into the response model.
        /// </summary>
        public async Task<ScreenshotListModel> GetScreenshotsForDay(string environmentId, DateTimeOffset? fromTime, DateTimeOffset? toTime,
            string updatedAfterTimestamp,
            Func<DateTimeOffset?, DateTimeOffset?, string, string, CancellationToken, Task<ScreenshotHelperResult>> getScreenshots,
            CancellationToken cancellationToken)
        {
            var result = await getScreenshots.Invoke(fromTime, toTime, environmentId, updatedAfterTimestamp, cancellationToken).ConfigureAwait(false);

            // An error is thrown only when it has both a non-empty message and a status code; an
            // error lacking either falls through to the document check.
            if (!string.IsNullOrEmpty(result.Error?.ErrorMessage) && result.Error.StatusCode != null)
            {
                throw CreateResultException(result.Error!.ErrorMessage!, result.Error.StatusCode.Value);
            }

            // The returned model takes its environment id from the fetched document, not from the
            // environmentId argument.
            var environment = result.Document.MustNotBeNull("result.Document").EnvironmentId;

            // Updates is a pair: Item2 holds the diffs to map and Item1 is passed on as the list
            // timestamp. When Updates is null, both are null.
            return new ScreenshotListModel(environment, result.Updates?.Item2.Select(CreateScreenshotResource).ToArray(), result.Updates?.Item1);
        }

        /// <summary>
        /// Splits urls on commas, ignoring empty entries, and makes one delegate call per URL using
        /// the capture time parsed from its file name. The first unparseable name or reported error
        /// throws, discarding the diffs gathered so far. Cancellation is checked between steps.
        /// </summary>
        public async Task<ScreenshotListModel> GenerateThumbnails(string urls, string environmentId, Func<string, DateTimeOffset, CancellationToken, Task<ScreenshotHelperResult>> generateThumbnails,
            CancellationToken cancellationToken)
        {
            var diff = new List<ScreenshotListUpdateDiff>();
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var url in urls.Split(",", StringSplitOptions.RemoveEmptyEntries))
            {
                if (!CaptureFileHelper.TryParseFileName(Path.GetFileName(url.Split('?')[0]), out var time, out _, out _,
                    out _, out _, out _, out _))
                {
                    throw new OperationValidationException("Invalid resource.");
                }
                cancellationToken.ThrowIfCancellationRequested();
                var result = await generateThumbnails(environmentId, time, cancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(result.Error?.ErrorMessage) && result.Error.StatusCode != null)
                {
                    throw CreateResultException(result.Error!.ErrorMessage!, result.Error.StatusCode.Value);
                }
                cancellationToken.ThrowIfCancellationRequested();
                diff.AddRange(result.Updates?.Item2!);
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Unlike GetScreenshotsForDay, this list carries no timestamp.
            return CreateScreenshotList(environmentId, diff.Select(CreateScreenshotResource).ToArray());
        }

        private ScreenshotListModel CreateScreenshotList(string environmentId, TimelineScreenshotModel[] screenshots, string? timestamp = null)
        {
            return new ScreenshotListModel(environmentId, screenshots, timestamp);
        }

        /// <summary>
        /// When Key is null, the model gets a null time, applicationChanged false and utcOffset 0.
        /// A size is computed only when both width and height are present.
        /// </summary>
        private TimelineScreenshotModel CreateScreenshotResource(ScreenshotListUpdateDiff update)
        {
            // Taking DateTime drops the offset, which is kept separately as whole hours in
            // utcOffset. For example, an offset of +05:30 yields 5.
            var time = update.Key?.Time.DateTime;

            var size = update.Key is { Width: not null, Height: not null }
                ? TimelineScreenshotSizeModel.GetScreenshotSize(update.Key.Width.Value, update.Key.Height.Value)
                : null;

            return new TimelineScreenshotModel(
                time: time,
                size: size,
                applicationChanged: update.Key?.ApplicationChanged ?? false,
                screenshotFileUrl: update.ScreenshotFileUrl,
                thumbnailUrl: update.ThumbnailUrl,
                utcOffset: update.Key?.Time.Offset.Hours ?? 0);
        }

        /// <summary>
        /// Maps the status code reported by a delegate to an exception type: 400 to
        /// ValidationException, 403 to SecurityException, 404 to NotFoundException, and any other
        /// code, such as 500, to InvalidOperationException.
        /// </summary>
        private static Exception CreateResultException(string message, int statusCode)
            => statusCode switch
            {
                400 => new ValidationException(message),
                403 => new SecurityException(message),
                404 => new NotFoundException(message),
                _ => new InvalidOperationException(message)
            };

        /// <summary>
        /// Collects the files from all selections first and only then deletes them one by one, so a
        /// failed range lookup stops the work before any file is deleted. Overlapping selections
        /// are not merged, so a file found in two of them is listed twice.
        /// </summary>
        private async Task DeleteScreenshotsAsync(int? userId, string storageId, Interval<long>[] selections, CancellationToken cancellationToken)
        {
            var captureFiles = new List<CaptureFile>();
            foreach (var selection in selections)
            {
                // Selection bounds are JSON time values that JsonHelper converts to dates before
                // the range query.
                var from = JsonHelper.FromJsonDateTime(selection.Start);
                var to = JsonHelper.FromJsonDateTime(selection.End);
                var captureFilesInRange = await _screenshotCaptureFileService.GetScreenshotsInRangeAsync(userId, storageId, from, to, CaptureFileOrder.DateDesc, cancellationToken).ConfigureAwait(false);
                if (captureFilesInRange == null)
                {
                    throw new ValidationException($"Failed to get screenshots between {from} and {to}");
                }
                captureFiles.AddRange(captureFilesInRange);
            }

            foreach (var file in captureFiles)
            {
                await _screenshotCaptureFileService.DeleteCaptureFileAsync(file, ScreenshotDeleteReason.UserInitiatedBulk, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only the final path segment is parsed. The last value produced by TryParseFileName is
        /// ignored.
        /// </summary>
        private CaptureFile? ParseScreenshotFromParameters(string screenshotParam, int userId, string storageId)
        {
            if (CaptureFileHelper.TryParseFileName(Path.GetFileName(screenshotParam), out var time, out var width, out var height, out var fileSize, out var applicationChanged, out var extension, out _))
            {
                return _screenshotStorageService.CreateCaptureFile(userId, storageId, time, width, height, fileSize, applicationChanged, extension);
            }

            return null;
        }
    }
}
