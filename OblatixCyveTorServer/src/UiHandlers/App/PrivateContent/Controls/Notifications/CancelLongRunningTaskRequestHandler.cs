/*
 * Handles a UI cancel request by passing the request's single-instance key to the shared
 * cancellation manager. Once that call completes, it returns an empty result.
 */
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Controls.Notifications;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.Notifications;

public class CancelLongRunningTaskRequestHandler : IRequestHandler<CancelLongRunningTaskRequest, Unit>
{
    private readonly LongRunningTaskCancellationManager _cancellationManager;

    public CancelLongRunningTaskRequestHandler(LongRunningTaskCancellationManager cancellationManager)
    {
        _cancellationManager = cancellationManager;
    }

    public async Task<Unit> Handle(CancelLongRunningTaskRequest request, CancellationToken cancellationToken)
    {
        // Only the key is passed on; the handler's own cancellation token is not given to the
        // manager.
        await _cancellationManager.CancelTaskAsync(request.SingleInstanceKey).ConfigureAwait(false);
        return Unit.Value;
    }
}
