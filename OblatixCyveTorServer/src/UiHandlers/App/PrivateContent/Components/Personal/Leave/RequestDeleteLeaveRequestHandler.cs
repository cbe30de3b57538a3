/*
 * Handles a leave deletion request by passing the leave id, approver id and parsed timestamp to
 * the leave service, then returns the mediator's empty Unit result once that call completes.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;

using global::Oblatix.CyveTor.Server.LeaveOfAbsence;

public class RequestDeleteLeaveRequestHandler : IRequestHandler<RequestDeleteLeaveRequest, Unit>
{
    private readonly LeaveService _leaveService;

    public RequestDeleteLeaveRequestHandler(LeaveService leaveService)
    {
        _leaveService = leaveService;
    }

    public async Task<Unit> Handle(RequestDeleteLeaveRequest request, CancellationToken cancellationToken)
    {
        // The timestamp is parsed with RandomSequence.Parse before the service is called, and
        // ConfigureAwait(false) drops the captured context, since only Unit.Value follows.
        await _leaveService.RequestDelete(request.LeaveId, request.ApproverId, RandomSequence.Parse(request.Timestamp), cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
