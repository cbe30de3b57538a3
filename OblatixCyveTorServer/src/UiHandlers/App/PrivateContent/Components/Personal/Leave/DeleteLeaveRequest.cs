/*
 * Lets a signed-in user delete a leave record by its id. The handler passes the id and the
 * cancellation token straight to LeaveService.DeleteAsync and returns Unit once that call
 * completes.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// Any signed-in user may send this. Ownership and permission checks are left to
/// LeaveService.DeleteAsync.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record DeleteLeaveRequest(int LeaveId) : IRequest<Unit>;

public class DeleteLeaveRequestHandler(LeaveService leaveService) : IRequestHandler<DeleteLeaveRequest, Unit>
{
    private readonly LeaveService _leaveService = leaveService;

    public async Task<Unit> Handle(DeleteLeaveRequest request, CancellationToken cancellationToken)
    {
        await _leaveService.DeleteAsync(request.LeaveId, cancellationToken).ConfigureAwait(false);

        // Unit.Value is reached only after the delete finishes, and any exception thrown by the
        // service propagates to the caller.
        return Unit.Value;
    }
}
