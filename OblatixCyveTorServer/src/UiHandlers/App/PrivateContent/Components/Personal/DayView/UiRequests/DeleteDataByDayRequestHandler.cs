/*
 * Deletes tracked activity for chosen times of a day across devices, for the signed-in user or,
 * after a tag-editing check, for another user. Client millisecond intervals become local-clock
 * second intervals. Each device's timelines are then locked one at a time and their activities in
 * those intervals deleted. Timelines that got at least one change are collected with their newest
 * change id. Screenshots in the same intervals are queued for deletion at the end, and the
 * collected timelines are returned so the page can refresh them.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Ui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    using Shared = global::Oblatix.CyveTor.Shared;

    public class DeleteDataByDayRequestHandler : IRequestHandler<DeleteDataByDayRequest, DeleteDataByDayResponse>
    {
        private readonly TimelinesHandlerHelper _timelinesHandlerHelper;
        private readonly ActivityService _activityService;
        private readonly Screenshots.ScreenshotsDeleteService _screenshotsDeleteService;
        private readonly TimelineLockService _timelineLockService;
        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly TagEditingUserHelper _tagEditingUserHelper;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserAccessor _userAccessor;

        public DeleteDataByDayRequestHandler(TimelinesHandlerHelper timelinesHandlerHelper, ActivityService activityService, Screenshots.ScreenshotsDeleteService screenshotsDeleteService, TimelineLockService timelineLockService, TimelineServiceHelper timelineServiceHelper, TagEditingUserHelper tagEditingUserHelper, GlobalAppSettings globalAppSettings, IUserAccessor userAccessor)
        {
            _timelinesHandlerHelper = timelinesHandlerHelper;
            _activityService = activityService;
            _screenshotsDeleteService = screenshotsDeleteService;
            _timelineLockService = timelineLockService;
            _timelineServiceHelper = timelineServiceHelper;
            _tagEditingUserHelper = tagEditingUserHelper;
            _globalAppSettings = globalAppSettings;
            _userAccessor = userAccessor;
        }

        public async Task<DeleteDataByDayResponse> Handle(DeleteDataByDayRequest request, CancellationToken cancellationToken)
        {
            // This runs before any settings, timeline or screenshot work, so a failed check stops
            // the request before anything is read or deleted.
            await _tagEditingUserHelper.AssertUserForTagEditingAsync(request.UserId, cancellationToken).ConfigureAwait(false);
            var timeZone = _globalAppSettings.GetSnapshot().GetTimeZoneInfoOrLocal();

            // Each interval is turned into an activity interval in the configured time zone, and
            // its local clock times become whole-second bounds. For example, 09:00 to 10:00 on the
            // page becomes a 09:00 to 10:00 local interval in seconds. The same array drives both
            // activity and screenshot deletion.
            Shared.Intervals.Interval<Shared.Time.DateTimeSeconds>[] selections = request.TimeIntervals.Select(t => CreateActivityTimeInterval(t, timeZone)).Select(t => Shared.Intervals.Interval.Create((Shared.Time.DateTimeSeconds)t.StartLocal, (Shared.Time.DateTimeSeconds)t.EndLocal)).ToArray();

            var changedTimelines = new List<TimelineLastChangeModel>();

            foreach (var environmentId in request.EnvironmentIds)
            {
                // Timelines are fetched one environment at a time; the second argument is true
                // only when no other user was named.
                var result = await _timelinesHandlerHelper.GetTimelinesAsync(
                    null, request.UserId == null, new[] { environmentId }, null, IncludeTimelineSourceType.WithPublicChangeLog, cancellationToken).ConfigureAwait(false);

                // For another user, only timelines that user owns and that the caller may edit
                // remain. The result is rebuilt so its environments and users stay as fetched.
                if (request.UserId != null)
                {
                    var timelines = (await _timelineServiceHelper.GetAuthorizedTimelinesAsync(result.Timelines.Where(t => t.OwnerId == request.UserId).ToArray(), Operation.EditTimelines, cancellationToken).ConfigureAwait(false)).ToArray();

                    result = new GetTimelinesResult(timelines, result.TimelineEnvironments, result.Users);
                }

                foreach (var timeline in result.Timelines)
                {
                    // The lock waits up to ten seconds and is released at the end of the using
                    // block. Timelines are therefore handled one after another, each under its own
                    // lock.
                    using (var timelineLock = await _timelineLockService.LockAndGetTimelineForUpdateAsync(timeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
                    {
                        var deleteResult = await _activityService.DeleteActivitiesAsync(timelineLock.Timeline, selections, cancellationToken).ConfigureAwait(false);
                        // Item2 holds the changes the deletion made. A timeline that lost nothing
                        // is left out of the response. Otherwise the last change's id is sent, for
                        // example the third id when three changes were made.
                        if (deleteResult.Item2.Any())
                        {
                            changedTimelines.Add(new TimelineLastChangeModel(deleteResult.Item1.TimelineKey, deleteResult.Item2.Last().ChangeId.Format()));
                        }
                    }
                }
            }

            // Marking is started but not awaited, so the response is returned without waiting for
            // screenshots to be marked. It covers every requested environment with the same
            // intervals, under the requested user or the signed-in one.
            _screenshotsDeleteService.MarkScreenshotsForDeletionByIntervalAsync(request.UserId ?? _userAccessor.User.UserId, request.EnvironmentIds, selections, Shared.Screenshots.Storage.Events.ScreenshotDeleteReason.Simple, cancellationToken).Forget();

            return new DeleteDataByDayResponse(changedTimelines.ToArray());
        }

        private static ActivityTimeInterval CreateActivityTimeInterval(TimeInterval timeInterval, TimeZoneInfo timeZone)
        {
            // The offset is taken at the interval's start and used for both ends. An interval that
            // crosses a daylight-saving change therefore keeps the start's offset at its end too.
            var utcOffset = timeZone.GetUtcOffset(Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.JsonHelper.FromJsonDateTime(timeInterval.FromMilliSeconds));

            return ActivityTimeInterval.CreateValidOrNull(
                new DateTimeOffset(Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.JsonHelper.FromJsonDateTime(timeInterval.FromMilliSeconds), utcOffset),
                new DateTimeOffset(Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.JsonHelper.FromJsonDateTime(timeInterval.ToMilliSeconds), utcOffset));
        }
    }
}
