/*
 * Resets a user's password by making a fresh secret, passing it with the user's username and
 * display name to the user service's lock call, and returning a management row whose activation
 * link is the set-password URL built from that same secret. Handle runs two permission checks
 * before it reads the target from the user cache. A missing cached user, or a null result from the
 * lock call, gives a response with a null model instead of an error.
 */
using System.Security;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public class ResetUserPasswordRequestHandler : IRequestHandler<ResetUserPasswordRequest, ResetUserPasswordResponse>
{
    private readonly IUserService _userService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly TokenGenerator _tokenGenerator;
    private readonly UserCache _userCache;
    private readonly MailUrlBuilder _mailUrlBuilder;
    private readonly IUserAccessor _userAccessor;

    /// <summary>Initializes a new instance of the <see cref="ResetUserPasswordRequestHandler" /> class.</summary>
    /// <param name="userService">The user service.</param>
    /// <param name="authorizationTokenAccessor">The Authorization token accessor.</param>
    /// <param name="tokenGenerator">The token generator.</param>
    /// <param name="userCache">The user cache.</param>
    /// <param name="mailUrlBuilder">The mail URL builder.</param>
    /// <param name="userAccessor">The user accessor.</param>
    public ResetUserPasswordRequestHandler(IUserService userService, IAuthorizationTokenAccessor authorizationTokenAccessor, TokenGenerator tokenGenerator, UserCache userCache,
        MailUrlBuilder mailUrlBuilder, IUserAccessor userAccessor)
    {
        _userService = userService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _tokenGenerator = tokenGenerator;
        _userCache = userCache;
        _mailUrlBuilder = mailUrlBuilder;
        _userAccessor = userAccessor;
    }

    /// <inheritdoc />
    public async Task<ResetUserPasswordResponse> Handle(ResetUserPasswordRequest request, CancellationToken cancellationToken)
    {
        // Both gates must pass. A missing edit flag throws a SecurityException, and the request
        // token must then also grant ManageUsers.
        if (!_userService.CanEditUsers)
            throw new SecurityException("User is not authorized to edit users.");

        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);
        var userToUnlock = _userCache.Get(request.UserId);
        if (userToUnlock == null)
            return new ResetUserPasswordResponse(null);

        // The secret is held in a local because it is used twice: first for the lock call, then to
        // build the link returned to the caller.
        var lockSecret = _tokenGenerator.Generate();
        userToUnlock = await _userService.LockUserAsync(new(userToUnlock.Username, userToUnlock.DisplayName, lockSecret), cancellationToken).ConfigureAwait(false);
        if (userToUnlock == null)
            return new ResetUserPasswordResponse(null);

        // Allowed operations are worked out for the updated user relative to the caller, and they
        // are sent to the UI as their enum names.
        var allowedOperations = await _userService.GetAllowedOperationsAsync(userToUnlock, _userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);
        // IsCurrentUser is true when the reset target is the caller, and a null email becomes an
        // empty string.
        return new ResetUserPasswordResponse(new UserManagementUserModel(
            userToUnlock.UserId,
            userToUnlock.Username,
            userToUnlock.Email ?? string.Empty,
            userToUnlock.DisplayName,
            _mailUrlBuilder.GetSetPasswordUrl(lockSecret),
            userToUnlock.ActiveStatus,
            userToUnlock.UserType,
            userToUnlock.UserId == _userAccessor.User.UserId,
            allowedOperations.Select(op => op.ToString()).ToArray()));
    }
}
