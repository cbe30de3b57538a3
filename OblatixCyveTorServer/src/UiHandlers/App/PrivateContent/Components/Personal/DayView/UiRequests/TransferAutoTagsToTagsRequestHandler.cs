/*
 * Handles a single-day transfer of auto-tag activities into a user's tags and reports whether any
 * were rejected for lacking approval. It resolves the user to edit, reads the day's activities
 * from the named auto-tag timeline and keeps the approved ones. It then ensures the user's tag
 * timeline exists and saves them with the requested tag mode. A count comparison after the save
 * picks the result code.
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

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class TransferAutoTagsToTagsRequestHandler(
    TagService tagService,
    IApprovedTagsContainerReader approvedTagsContainerReader,
    AutoTagActivityReader autoTagActivityReader,
    ITimelineService timelineService,
    GlobalAppSettings globalAppSettings,
    ServerTagTimelineService serverTagTimelineService,
    TagEditingUserHelper tagEditingUserHelper,
    IUserAccessor userAccessor
)
    : IRequestHandler<TransferAutoTagsToTagsRequest, TransferAutoTagsToTagsResponse>
{
    public async Task<TransferAutoTagsToTagsResponse> Handle(TransferAutoTagsToTagsRequest request, CancellationToken cancellationToken)
    {
        // The helper receives the request's UserId, which may be null.
        var user = await tagEditingUserHelper
            .GetUserForTagEditingAsync(request.UserId, cancellationToken)
            .ConfigureAwait(false);
        
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // An unknown timeline key aborts with a NotFoundException before anything is read or
        // saved.
        var autoTagTimeline = await timelineService
            .GetTimelineAsync(request.TimelineKey, cancellationToken)
            .ConfigureAwait(false)
            ?? throw new NotFoundException($"Timeline {request.TimelineKey} not found");
        
        var autoTagActivities = await autoTagActivityReader
            .GetActivitiesAsync(autoTagTimeline, request.Date.RealDayStartTime(dayStartShift), request.Date.RealDayEndTime(dayStartShift), null, cancellationToken)
            .ConfigureAwait(false);

        var approvedTagsContainer = await approvedTagsContainerReader
            .GetAsync(user.UserId, cancellationToken)
            .ConfigureAwait(false);
            
        // Same mapping and approval filter as the range service; Where is the only step that drops
        // items, so the gap in length equals the number of unapproved activities.
        var activitiesToSave = autoTagActivities
            .Select(a => new TagActivityToSave(null, a.Name, a.Notes, ActivityTimeInterval.CreateValidOrNull(a.StartTime, a.EndTime)))
            .Where(a => approvedTagsContainer.IsApproved(a.TagCombination.GetAllSingleTagsInSingleCasingFromTagCombination()))
            .ToArray();

        var tagTimeline = await serverTagTimelineService
            .EnsureServerTagTimelineCreatedForUserAsync(user, cancellationToken)
            .ConfigureAwait(false)
            ?? throw new NotFoundException($"Tag timeline not found for user {user.UserId}.");

        // Matching ignores case, so a member name in any casing works; an unknown name makes
        // Enum.Parse throw after the reads but before any save.
        var tagMode = Enum.Parse<TagMode>(request.TagMode, true);
        
        // The save result is ignored, since only one day is written and no updated timeline is
        // needed afterward.
        await tagService.SaveAsync(
            tagTimeline,
            activitiesToSave,
            tagMode,
            user.UserId == userAccessor.User.UserId ? null : user.Username,
            cancellationToken
        ).ConfigureAwait(false);
        
        // For example, 5 activities read and 3 approved gives 5 > 3 and SomeTagsNotApproved, yet
        // the 3 are still saved; 0 read gives 0 > 0 false and Success.
        return autoTagActivities.Length > activitiesToSave.Length
            ? new TransferAutoTagsToTagsResponse(TransferAutoTagsToTagsResultCode.SomeTagsNotApproved)
            : new TransferAutoTagsToTagsResponse(TransferAutoTagsToTagsResultCode.Success);
    }
}
