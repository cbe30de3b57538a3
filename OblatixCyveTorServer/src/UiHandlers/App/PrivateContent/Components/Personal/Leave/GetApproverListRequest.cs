/*
 * Answers the UI with everyone the signed-in user may pick as a leave approver. The handler asks
 * LeaveApproverReader for the current user's approvers as an async stream, drops the user
 * themself, converts each remaining entry to a LeaveUserModel and collects them into an array for
 * the response.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using System.Data;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetApproverListRequest() : IRequest<GetApproverListResponse>;

public record GetApproverListResponse(LeaveUserModel[] Approvers);

/// <summary>
/// Lists the users the current user can send leave to for approval.
/// </summary>
public class GetApproverListRequestHandler(LeaveApproverReader leaveApproverReader, IUserAccessor userAccessor) : IRequestHandler<GetApproverListRequest, GetApproverListResponse>
{
    private readonly LeaveApproverReader _leaveApproverReader = leaveApproverReader;
    private readonly IUserAccessor _userAccessor = userAccessor;

    public async Task<GetApproverListResponse> Handle(GetApproverListRequest request, CancellationToken cancellationToken)
    {
        // This is not awaited here. The approvers are streamed and only read by ToArrayAsync
        // below.
        var approvers = _leaveApproverReader.GetApproversForUserAsync(_userAccessor.User.UserId, cancellationToken);

        // Comparing against the current UserId means a user listed as their own approver is never
        // offered to themself; the accessor's User is read again for each element.
        var approversDto = await approvers
            .Where(u => u.UserId != _userAccessor.User.UserId)
            .Select(LeaveUserModel.Create)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return new GetApproverListResponse(approversDto);
    }
}
