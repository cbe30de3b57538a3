/*
 * Counts how many existing leaves use a given leave type, for use before that type is deleted. The
 * handler loads every leave through LeaveService and filters them in memory by LeaveTypeId,
 * returning only the count.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Modify)]
public record ConfirmDeleteLeavesForLeaveTypeRequest(int Id) : IRequest<ConfirmDeleteLeavesForLeaveTypeResponse>;

public record ConfirmDeleteLeavesForLeaveTypeResponse(int LeaveCount);

public class ConfirmDeleteLeavesForLeaveTypeRequestHandler : IRequestHandler<ConfirmDeleteLeavesForLeaveTypeRequest, ConfirmDeleteLeavesForLeaveTypeResponse>
{
	private readonly LeaveService _leaveService;

	public ConfirmDeleteLeavesForLeaveTypeRequestHandler(LeaveService leaveService)
	{
		_leaveService = leaveService;
	}

	public async Task<ConfirmDeleteLeavesForLeaveTypeResponse> Handle(
		ConfirmDeleteLeavesForLeaveTypeRequest request,
		CancellationToken cancellationToken)
	{
		var leaves = await _leaveService.GetAllAsync(cancellationToken).ConfigureAwait(false);

		// An unknown or unused Id yields 0. For example, leaves with types 1, 1 and 2 and a
		// request Id of 1 give a LeaveCount of 2.
		var numberOfLeavesWithDeletingType = leaves.Count(x => x.LeaveTypeId == request.Id);

		return new ConfirmDeleteLeavesForLeaveTypeResponse(numberOfLeavesWithDeletingType);
	}
}
