/*
 * Queues a tag color change as a long-running group update and answers at once, so the caller
 * neither waits for the change nor learns its outcome from this request. The handler only forwards
 * the request, four string arguments and a callback to the task runner, which later calls the tag
 * editor service.
 */
using System.Reactive;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor
{
    [UiRequest(UiRequestAccess.Modify)]
    public record ChangeTagColorRequest(int CommonId, string NewColor, int? UserId, int? TeamId) : IRequest<Unit>, ITagEditorUpdateRequest;

    public class ChangeTagColorRequestHandler : IRequestHandler<ChangeTagColorRequest, Unit>
    {
        private readonly TagEditorService _tagEditorService;
        private readonly TagEditorLongUpdateTaskRunner _tagEditorLongUpdateTaskRunner;

        public ChangeTagColorRequestHandler(TagEditorService tagEditorService, TagEditorLongUpdateTaskRunner tagEditorLongUpdateTaskRunner)
        {
            _tagEditorService = tagEditorService;
            _tagEditorLongUpdateTaskRunner = tagEditorLongUpdateTaskRunner;
        }

        public Task<Unit> Handle(ChangeTagColorRequest request, CancellationToken cancellationToken)
        {
            // The callback uses the group id and user id that the runner supplies, not values read
            // here, and it honours the runner's own cancellation token instead of the request's
            // token.
            _tagEditorLongUpdateTaskRunner.StartAndForget(TagEditorUpdateType.Group, request,
                                                            "ChangeTagColor",
                                                            "CancelTagChangeColor",
                                                            "tagEditor.changeTagColorInProgress",
                                                            "tagEditor.changeTagColorError",
                                                            (userId, groupId, updateCancellationToken) => _tagEditorService.ChangeTagColorAsync(groupId, request.NewColor, userId, updateCancellationToken));
            // Returns an already completed Unit, so any failure in the background work never
            // reaches this caller.
            return Task.FromResult(Unit.Default);
        }
    }
}
