/*
 * Looks up one user by username for the administration screen and returns it as a
 * UserManagementUserModel, or a null User when the name is empty or nothing matches. The
 * ManageUsers operation is asserted first; the user is then resolved through IUserService from a
 * user source holding only the username. The operations allowed on that user are computed relative
 * to the signed-in caller. A set-password link is added only when the caller can edit users and
 * the user still has a stored lock secret, which is decrypted to build it.
 */
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.Modify)]
public record GetUserManagementUserByUsernameRequest(string Username) : IRequest<GetUserManagementUserByUsernameResponse>;

public record GetUserManagementUserByUsernameResponse(UserManagementUserModel? User);

/// <summary>
/// Looks up a single user for the administration screen; a null User in the response means no
/// match.
/// </summary>
public class GetUserManagementUserByUsernameRequestHandler : IRequestHandler<GetUserManagementUserByUsernameRequest, GetUserManagementUserByUsernameResponse>
{
    private readonly IUserService _userService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserAccessor _userAccessor;
    private readonly MailUrlBuilder _mailUrlBuilder;

    public GetUserManagementUserByUsernameRequestHandler(
        IUserService userService, 
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserAccessor userAccessor,
        MailUrlBuilder mailUrlBuilder)
    {
        _userService = userService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _mailUrlBuilder = mailUrlBuilder;
    }

    public async Task<GetUserManagementUserByUsernameResponse> Handle(GetUserManagementUserByUsernameRequest request, CancellationToken cancellationToken)
    {
        // The username is inspected only after this assertion, so even an empty name goes through
        // the authorization check.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        // An empty username returns no user instead of throwing, unlike user creation.
        if (string.IsNullOrEmpty(request.Username))
        {
            return new GetUserManagementUserByUsernameResponse(null);
        }

        // Create a user source with just the username to find the user
        var source = _userService.CreateUserSource(request.Username, null, null, null, null, null, null);

        var serverUser = await _userService.GetAsync(source, cancellationToken).ConfigureAwait(false);

        // A missing user is not an error: the client gets the same null-User response as for an
        // empty username.
        if (serverUser == null)
        {
            return new GetUserManagementUserByUsernameResponse(null);
        }

        // Get allowed operations for this user
        var operations = await _userService.GetAllowedOperationsAsync(
            serverUser,
            _userAccessor.User.UserId,
            cancellationToken).ConfigureAwait(false);

        // The link is null unless the caller can edit users and LockSecret is non-empty, so
        // callers without edit rights still see the user but never receive the decrypted secret
        // inside a URL; the flag after UserType is true only when the found user is the caller.
        return new GetUserManagementUserByUsernameResponse(
            new UserManagementUserModel(
                serverUser.UserId,
                serverUser.Username,
                serverUser.Email ?? string.Empty,
                serverUser.DisplayName,
                !_userService.CanEditUsers || string.IsNullOrEmpty(serverUser.LockSecret) ? null : _mailUrlBuilder.GetSetPasswordUrl(EncryptionHelper.Decrypt(serverUser.LockSecret)),
                serverUser.ActiveStatus,
                serverUser.UserType,
                serverUser.UserId == _userAccessor.User.UserId,
                operations.Select(o => o.ToString()).ToArray()
            )
        );
    }
}
