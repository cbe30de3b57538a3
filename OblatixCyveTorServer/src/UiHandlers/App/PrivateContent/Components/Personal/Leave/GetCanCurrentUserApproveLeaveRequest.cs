/*
 * Answers whether the current user may approve leave for a given user. For another user's leave
 * the answer comes from the authorization token; for the user's own leave, or when no user id is
 * sent, it comes from LeaveService.CanCurrentUserSkipApproval.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetCanCurrentUserApproveLeaveRequest(int? LeaveUserId) : IRequest<GetCanCurrentUserApproveLeaveResponse>;

public record GetCanCurrentUserApproveLeaveResponse(
	bool CanCurrentUserApproveLeave);

public class GetCanCurrentUserApproveLeaveRequestHandler(
	IAuthorizationTokenAccessor authorizationTokenAccessor,
	IUserAccessor userAccessor,
	LeaveService leaveService
) : IRequestHandler<GetCanCurrentUserApproveLeaveRequest, GetCanCurrentUserApproveLeaveResponse>
{
	public async Task<GetCanCurrentUserApproveLeaveResponse> Handle(
		GetCanCurrentUserApproveLeaveRequest request, CancellationToken cancellationToken)
	{
		// Example: with LeaveUserId 7 and current user 3, the handler checks the token for any
		// EditLeaveOfAbsenceRequests resource key; with LeaveUserId null or 3, it awaits the
		// service instead.
		var canCurrentUserApproveLeave = request.LeaveUserId is { } leaveUserId && leaveUserId != userAccessor.User.UserId
			? authorizationTokenAccessor.Token.GetAuthorizedResourceKeys(Operation.EditLeaveOfAbsenceRequests).Any()
			: await leaveService.CanCurrentUserSkipApproval().ConfigureAwait(false);

		return new(canCurrentUserApproveLeave);
	}
}
