/*
 * Handles a UI request that passes a leave id and a timestamp to LeaveService.CancelDeleteRequest
 * and awaits it, returning Unit because the caller gets no data back.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record CancelDeleteLeaveRequestRequest(
        int? LeaveId,
        string Timestamp)
        : IRequest<Unit>;

public class CancelDeleteLeaveRequestRequestHandler(LeaveService leaveService) : IRequestHandler<CancelDeleteLeaveRequestRequest, Unit>
{
    private readonly LeaveService _leaveService = leaveService;

    public async Task<Unit> Handle(CancelDeleteLeaveRequestRequest request, CancellationToken cancellationToken)
    {
        // The timestamp arrives as a string and is parsed with RandomSequence.Parse; both it and
        // the leave id pass through MustNotBeNull before the service is called.
        await _leaveService.CancelDeleteRequest(
                request.LeaveId.MustNotBeNull(),
                RandomSequence.Parse(request.Timestamp).MustNotBeNull(),
                cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
