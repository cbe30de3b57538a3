/*
 * Creates a leave type or renames and recolors an existing one. A request without an Id saves a
 * new type; with an Id, the stored type is loaded, changed and saved back. The permission check
 * and the non-empty checks run before any database call.
 */
using System.ComponentModel.DataAnnotations;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Modify)]
public record EditLeaveTypeRequest(int? Id, string TypeName, string Color) : IRequest;

public class EditLeaveTypeRequestHandler : IRequestHandler<EditLeaveTypeRequest>
{
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public EditLeaveTypeRequestHandler(LeaveTypeDatabase leaveTypeDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_leaveTypeDatabase = leaveTypeDatabase;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(EditLeaveTypeRequest request, CancellationToken cancellationToken)
	{
		// Runs before validation, so a caller without this permission reaches neither the input
		// checks nor the database.
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureLeaveOfAbsence);

		// Only null and "" are rejected here; a name made only of spaces still passes.
		if (string.IsNullOrEmpty(request.TypeName))
			throw new ValidationException("Name cannot be empty");

		if (string.IsNullOrEmpty(request.Color))
			throw new ValidationException("Color cannot be empty");

		if (request.Id is null)
			await _leaveTypeDatabase.SaveAsync(Server.LeaveOfAbsence.LeaveType.CreateNew(request.TypeName, request.Color), cancellationToken).ConfigureAwait(false);
		else
		{
			// An Id that matches no stored type ends in NotFoundException rather than creating a
			// new type.
			var existingType = await _leaveTypeDatabase.GetAsync(request.Id.Value, cancellationToken).ConfigureAwait(false) ??
				throw new NotFoundException($"Leave type with ID {request.Id} was not found");

			// A type with any SpecialType value cannot be edited through this request.
			if (existingType.SpecialType.HasValue)
				throw new OperationValidationException($"Cannot update leave type {request.Id}");

			// Copies the stored record and keeps every property except Name and Color.
			existingType = existingType with
			{
				Name = request.TypeName,
				Color = request.Color
			};

			await _leaveTypeDatabase.SaveAsync(existingType, cancellationToken).ConfigureAwait(false);
		}

		return Unit.Value;
	}
}
