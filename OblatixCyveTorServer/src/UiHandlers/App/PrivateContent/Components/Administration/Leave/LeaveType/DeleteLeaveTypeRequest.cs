/*
 * Deletes a leave type together with every leave that references it. Handle first checks that the
 * caller may configure leave of absence and loads the type. It returns quietly when the type does
 * not exist, so repeating a delete does nothing. Types with a SpecialType set are refused with a
 * validation error. Otherwise the matching leaves are force-deleted one by one through
 * LeaveService, and only then is the type removed from LeaveTypeDatabase.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Modify)]
public record DeleteLeaveTypeRequest(int Id) : IRequest;

public class DeleteLeaveTypeRequestHandler : IRequestHandler<DeleteLeaveTypeRequest>
{
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly LeaveService _leaveService;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public DeleteLeaveTypeRequestHandler(
		LeaveTypeDatabase leaveTypeDatabase,
		LeaveService leaveService,
		IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_leaveTypeDatabase = leaveTypeDatabase;
		_leaveService = leaveService;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(DeleteLeaveTypeRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureLeaveOfAbsence);

		var leaveType = await _leaveTypeDatabase.GetAsync(request.Id, cancellationToken).ConfigureAwait(false);

		if (leaveType is null)
			return Unit.Value;

		// Any SpecialType value blocks deletion, whatever that value is.
		if (leaveType.SpecialType.HasValue)
			throw new OperationValidationException($"Cannot delete leave type {request.Id}");

		var leaves = await _leaveService.GetAllAsync(cancellationToken).ConfigureAwait(false);

		// The Ids are copied into an array before any deletion starts, so the loop works on a
		// fixed list.
		var leavesToDelete = leaves
			.Where(x => x.LeaveTypeId == request.Id)
			.Select(l => l.Id)
			.ToArray();

		foreach (var leaveId in leavesToDelete)
		{
			await _leaveService.ForceDeleteAsync(leaveId, cancellationToken).ConfigureAwait(false);
		}

		// The type is deleted last. If any leave deletion throws, the type stays in place.
		await _leaveTypeDatabase.DeleteAsync(request.Id, cancellationToken).ConfigureAwait(false);

		return Unit.Value;
	}
}
