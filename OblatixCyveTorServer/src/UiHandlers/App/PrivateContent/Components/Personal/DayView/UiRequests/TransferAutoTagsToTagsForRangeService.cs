/*
 * Copies approved auto-tag activities from one auto-tag timeline into a user's tag timeline, one
 * day at a time over a date range. The source timeline, day start shift, tag timeline and
 * approved-tag container are loaded once. Each day is then read, filtered and saved, and each
 * save's updated timeline feeds the next save, so days must run in sequence.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Plugins.AutoTagging;
using Oblatix.CyveTor.Server.Plugins.AutoTagging.ServerTagging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class TransferAutoTagsToTagsForRangeService(
    TagService tagService,
    IApprovedTagsContainerReader approvedTagsContainerReader,
    AutoTagActivityReader autoTagActivityReader,
    ITimelineService timelineService,
    GlobalAppSettings globalAppSettings,
    ServerTagTimelineService serverTagTimelineService,
    IUserAccessor userAccessor)
{
    /// <summary>
    /// Unapproved activities are dropped without notice; unlike the single-day handler, nothing
    /// tells the caller how many were skipped.
    /// </summary>
    public async Task TransferAutoTagsToTagsAsync(
        DateOnly from,
        DateOnly to,
        ServerUser user,
        TagMode tagMode,
        string timelineKey,
        CancellationToken cancellationToken)
    {
        var autoTagTimeline = await timelineService
            .GetTimelineAsync(timelineKey, cancellationToken)
            .ConfigureAwait(false)
            ?? throw new NotFoundException($"Timeline {timelineKey} not found");

        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // Creates the user's tag timeline when needed; a null result becomes a NotFoundException
        // before any day is touched.
        var tagTimeline = await serverTagTimelineService
            .EnsureServerTagTimelineCreatedForUserAsync(user, cancellationToken)
            .ConfigureAwait(false)
            ?? throw new NotFoundException($"Tag timeline not found for user {user.UserId}.");

        var approvedTagsContainer = await approvedTagsContainerReader
            .GetAsync(user.UserId, cancellationToken)
            .ConfigureAwait(false);
        
        foreach (var date in from.Through(to))
        {
            // Every date's window is built by RealDayStartTime and RealDayEndTime with the same
            // shared shift.
            var autoTagActivities = await autoTagActivityReader
                .GetActivitiesAsync(autoTagTimeline, date.RealDayStartTime(dayStartShift), date.RealDayEndTime(dayStartShift), null, cancellationToken)
                .ConfigureAwait(false);

            // An activity is kept only if the approved-tag container accepts the single tags of
            // its tag combination; CreateValidOrNull may leave it without an interval.
            var activitiesToSave = autoTagActivities
                .Select(a => new TagActivityToSave(null, a.Name, a.Notes, ActivityTimeInterval.CreateValidOrNull(a.StartTime, a.EndTime)))
                .Where(a => approvedTagsContainer.IsApproved(a.TagCombination.GetAllSingleTagsInSingleCasingFromTagCombination()))
                .ToArray();
            
            var saveResult = await tagService.SaveAsync(
                    tagTimeline,
                    activitiesToSave,
                    tagMode,
                    user.UserId == userAccessor.User.UserId ? null : user.Username,
                    cancellationToken)
                .ConfigureAwait(false);
            
            // Without this, the next day's save would start from the timeline as it stood before
            // this day's changes.
            tagTimeline = saveResult.UpdatedTimeline;
        }
    }
}
