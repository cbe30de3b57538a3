/*
 * Archives a user for the UI. The handler returns quietly when user editing is disabled or the id
 * matches no user, and throws SecurityException when the caller may not archive that user.
 * Otherwise it may drop the user from the server Administrator role, then saves the archived user.
 */
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(CyveTor.Shared.Ui.UiRequestAccess.View)]
public record ArchiveUserRequest(int UserId, bool KeepUserAsAdministrator) : IRequest<Unit>;
public class ArchiveUserRequestHandler(
	IUserDatabase userDatabase,
	IUserService userService,
	IAuthorizationTokenAccessor authorizationTokenAccessor,
	IUserAccessor userAccessor,
	ServerRoleDatabase serverRoleDatabase) : IRequestHandler<ArchiveUserRequest, Unit>
{
	public async Task<Unit> Handle(ArchiveUserRequest request, CancellationToken cancellationToken)
	{
		// This returns Unit without an error, so the caller gets the same result as after a
		// successful archive.
		if (!userService.CanEditUsers)
			return Unit.Value;

		authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

		ServerUser? user = await userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);

		if (user is null)
			return Unit.Value;

		// The permission is checked against the calling user's id from userAccessor, not against
		// anything in the request.
		bool isAllowedArchiveOperations = await userService.CheckAllowedOperationsAsync(user, userAccessor.User.UserId, ServerUserOperation.Archive, cancellationToken);


		if (!isAllowedArchiveOperations)
			throw new SecurityException($"Current user is not allowed to archive user with id {user.UserId}");


		// Administrator membership is removed only when the request does not ask to keep it, and
		// this happens before the archived user is saved.
		if(!request.KeepUserAsAdministrator)
			await serverRoleDatabase.RemoveMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), cancellationToken, [user.UserId]).ConfigureAwait(false);


		await userDatabase.SaveAsync(user.Archive(), cancellationToken).ConfigureAwait(false);

		return Unit.Value;
	}
}
