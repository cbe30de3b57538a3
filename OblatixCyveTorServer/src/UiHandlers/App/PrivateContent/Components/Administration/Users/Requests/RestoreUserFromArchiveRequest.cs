/*
 * Reactivates an archived user. Handle checks the caller's edit flag and the ManageUsers token,
 * loads the user from the user database, confirms that the caller may perform Unarchive on that
 * user, and then saves the activated user.
 */
using System.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

/// <summary>Request to restore a user from the archive.</summary>
/// <param name="UserId">The ID of the user to restore.</param>
[UiRequest]
public record RestoreUserFromArchiveRequest(int UserId) : IRequest<Unit>;

public class RestoreUserFromArchiveRequestHandler : IRequestHandler<RestoreUserFromArchiveRequest, Unit>
{
    private readonly IUserDatabase _userDatabase;
    private readonly IUserService _userService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserAccessor _userAccessor;

    /// <summary>Initializes a new instance of the <see cref="RestoreUserFromArchiveRequestHandler" /> class.</summary>
    public RestoreUserFromArchiveRequestHandler(IUserDatabase userDatabase, IUserService userService, IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor)
    {
        _userDatabase = userDatabase;
        _userService = userService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
    }

    /// <inheritdoc />
    public async Task<Unit> Handle(RestoreUserFromArchiveRequest request, CancellationToken cancellationToken)
    {
        // Without the edit flag the request ends with Unit instead of throwing, so the UI receives
        // no error.
        var isAuthorized = _userService.CanEditUsers;
        if (!isAuthorized)
            return Unit.Value;

        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);
        // An unknown id is also treated as a no-op rather than a failure.
        var user = await _userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        if (user == null)
            return Unit.Value;

        // The per-user permission is checked against the caller's id. Unlike the earlier gates, a
        // denial here throws a SecurityException that names the target id.
        var isAllowed = await _userService.CheckAllowedOperationsAsync(user, _userAccessor.User.UserId, ServerUserOperation.Unarchive, cancellationToken);
        if (!isAllowed)
        {
            throw new SecurityException($"Current user is not allowed to unarchive user with id {user.UserId}");
        }

        // Activate produces the user to persist. That result is saved, and the caller gets only
        // Unit back.
        await _userDatabase.SaveAsync(user.Activate(), cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
