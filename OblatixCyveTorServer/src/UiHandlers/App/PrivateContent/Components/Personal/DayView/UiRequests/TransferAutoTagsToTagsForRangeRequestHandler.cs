/*
 * Starts a background job that copies a user's automatic tags into regular tags over a time range,
 * then returns without waiting for it. The target user comes from the tag-editing helper, and the
 * tag mode is parsed from the request text. The job runs through LongRunningTaskRunner under a key
 * built from the target user's id. When a job with that key is already running, the runner's
 * TaskAlreadyRunningException becomes an OperationValidationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class TransferAutoTagsToTagsForRangeRequestHandler : IRequestHandler<TransferAutoTagsToTagsForRangeRequest, Unit>
    {
        private readonly TagEditingUserHelper _tagEditingUserHelper;
        private readonly LongRunningTaskRunner _longRunningTaskRunner;
        private readonly TransferAutoTagsToTagsForRangeService _transferAutoTagsToTagsForRangeService;
        private readonly IUserAccessor _userAccessor;

        public TransferAutoTagsToTagsForRangeRequestHandler(TagEditingUserHelper tagEditingUserHelper, LongRunningTaskRunner longRunningTaskRunner,
            TransferAutoTagsToTagsForRangeService transferAutoTagsToTagsForRangeService, IUserAccessor userAccessor)
        {
            _tagEditingUserHelper = tagEditingUserHelper;
            _longRunningTaskRunner = longRunningTaskRunner;
            _transferAutoTagsToTagsForRangeService = transferAutoTagsToTagsForRangeService;
            _userAccessor = userAccessor;
        }

        public async Task<Unit> Handle(TransferAutoTagsToTagsForRangeRequest request, CancellationToken cancellationToken)
        {
            var currentUser = _userAccessor.User;
            var user = await _tagEditingUserHelper.GetUserForTagEditingAsync(request.UserId, cancellationToken).ConfigureAwait(false);
            // Parsing ignores case. An unknown mode name throws here, before any job is started.
            var mode = Enum.Parse<TagMode>(request.TagMode, true);
            try
            {
                // The task key contains only the target user id, so a second request for the same
                // user collides whatever its range or timeline. The progress notification goes to
                // the requesting user, with message keys for the in-progress and error states.
                _longRunningTaskRunner.StartAndForget(
                    $"TransferAutoTagsToTags/{user.UserId}",
                    CreateNotification.UserInProgress(currentUser.UserId, $"TransferAutoTagsToTagsForRange/{user.UserId}", null, $"TransferAutoTagsToTags/{user.UserId}",
                        "dayView.copyAutoTagsToTagsInProgress", "dayView.copyAutoTagsToTagsError", null),
                    async ct => await _transferAutoTagsToTagsForRangeService.TransferAutoTagsToTagsAsync(request.From, request.To, user, mode, request.TimelineKey, ct));
            }
            catch (TaskAlreadyRunningException)
            {
                throw new OperationValidationException("Transfer autotags to tags is already running", "AutoTags/DuplicateTransferTask");
            }

            // Returns as soon as the job is started, before the transfer has finished. The job
            // receives the runner's token, not this request's cancellationToken.
            return Unit.Value;
        }
    }
}
