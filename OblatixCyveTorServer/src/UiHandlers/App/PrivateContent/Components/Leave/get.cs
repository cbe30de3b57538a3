/*
 * Loads one leave by id for display by the UI. It first fetches the bare entity and throws
 * NotFoundException when it is missing. The loaded entity is then passed back to the service to
 * attach its user and approver, and the result is wrapped in a LeaveModel.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetLeaveRequest(int LeaveId) : IRequest<GetLeaveResponse>;

public record GetLeaveResponse(
    LeaveModel Leave
);

public class GetLeaveRequestHandler(
    LeaveService leaveService
) : IRequestHandler<GetLeaveRequest, GetLeaveResponse>
{
    public async Task<GetLeaveResponse> Handle(GetLeaveRequest request, CancellationToken cancellationToken)
    {
        var leave = await leaveService.GetAsync(request.LeaveId, cancellationToken).ConfigureAwait(false);

        if (leave is null)
        {
            throw new NotFoundException($"Leave with id {request.LeaveId} was not found");
        }
        
        // This call takes the loaded entity rather than the id, so the null check above must run
        // first.
        var leaveWithUserAndApprover = await leaveService.GetWithUserAndApproverAsync(leave, cancellationToken).ConfigureAwait(false);
        
        return new GetLeaveResponse(
            LeaveModel.Create(leaveWithUserAndApprover)
        );
    }
}
