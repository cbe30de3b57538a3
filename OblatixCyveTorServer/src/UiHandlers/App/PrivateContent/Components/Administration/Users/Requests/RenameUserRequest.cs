/*
 * Changes a user's display name when the user service allows editing users. If editing is
 * disabled, the request returns before any permission check. An unknown user ID is skipped without
 * an error.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.View)]
public record RenameUserRequest(int UserId, string NewDisplayName) : IRequest<Unit>;

public class RenameUserRequestHandler(IUserDatabase userDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor, IUserService userService) : IRequestHandler<RenameUserRequest, Unit>
{
    public async Task<Unit> Handle(RenameUserRequest request, CancellationToken cancellationToken)
    {
        if (!userService.CanEditUsers)
        {
            return Unit.Value;
        }

        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);
        if (await userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false) is { } user)
        {
            // The username and key are copied from the loaded record, so the saved user differs
            // only in its display name.
            await userDatabase.SaveAsync(user.Update(user.Username, request.NewDisplayName, user.UserKey, null), cancellationToken).ConfigureAwait(false);
        }

        return Unit.Value;
    }
}
