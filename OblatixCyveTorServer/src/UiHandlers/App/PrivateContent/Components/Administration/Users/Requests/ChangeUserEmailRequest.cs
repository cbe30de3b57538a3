/*
 * Changes a user's email address by checking the global authentication type, asserting the
 * caller's token for user management, and then passing the user id and new address to the user
 * service.
 */
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(CyveTor.Shared.Ui.UiRequestAccess.View)]
public record ChangeUserEmailRequest(int UserId, string NewEmail) : IRequest<Unit>;
public class ChangeUserEmailRequestHandler(
	IAuthorizationTokenAccessor authorizationTokenAccessor,
	IUserService userService,
	GlobalAppSettings globalAppSettings) : IRequestHandler<ChangeUserEmailRequest, Unit>
{
	public async Task<Unit> Handle(ChangeUserEmailRequest request, CancellationToken cancellationToken)
	{
		// The snapshot is read once per request, and only its authentication type is used here.
		IGlobalAppSettingsSnapshot globalSettingsSnapshot = globalAppSettings.GetSnapshot();
		// Under OpenIdConnect the request is rejected before any authorization check or change is
		// made.
		if (globalSettingsSnapshot.AuthenticationType() == "OpenIdConnect")
			throw new InvalidOperationException("Changing user email is not allowed with OpenIdConnect authentication.");


		// Needs only Write permission, whereas archiving needs Manage.
		authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

		// This handler does not check the user id or the address format itself; both values go to
		// the user service unchanged.
		await userService.ChangeUserEmailAsync(request.UserId, request.NewEmail, cancellationToken).ConfigureAwait(false);

		// Unit carries no data, so the caller learns of success only from the call finishing
		// without an exception.
		return Unit.Value;
	}
}
