/*
 * Creates a new user from an administration request and returns the row the user-management screen
 * shows for it. Handle checks the edit switch and the caller's ManageUsers grant, requires a
 * username and display name, builds a user source with a generated token, and checks the requested
 * role IDs against the displayable server roles. All of these checks run before anything is
 * stored, so a rejected request creates no user. The response carries a set-password link built
 * from the decrypted lock secret and the operations the current user may perform on the new user.
 */
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using System.Security;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public class CreateUserRequestHandler : IRequestHandler<CreateUserRequest, CreateUserResponse>
{
    private readonly ServerRoleDatabase _serverRoleDatabase;
    private readonly IUserService _userService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly TokenGenerator _tokenGenerator;
    private readonly IUserAccessor _userAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly MailUrlBuilder _mailUrlBuilder;

    public CreateUserRequestHandler(
        ServerRoleDatabase serverRoleDatabase,
        IUserService userService,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        TokenGenerator tokenGenerator,
        IUserAccessor userAccessor,
        GlobalAppSettings globalAppSettings,
        MailUrlBuilder mailUrlBuilder)
    {
        _serverRoleDatabase = serverRoleDatabase;
        _userService = userService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _tokenGenerator = tokenGenerator;
        _userAccessor = userAccessor;
        _globalAppSettings = globalAppSettings;
        _mailUrlBuilder = mailUrlBuilder;
    }

    public async Task<CreateUserResponse> Handle(CreateUserRequest request, CancellationToken cancellationToken)
    {
        // Two separate gates: the service-level edit switch, which throws SecurityException here,
        // and then the ManageUsers grant on the caller's token.
        if (!_userService.CanEditUsers)
        {
            throw new SecurityException("User is not authorized to edit users.");
        }
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        if (string.IsNullOrEmpty(request.Username))
        {
            throw new ArgumentNullException("Username");
        }

        if (string.IsNullOrEmpty(request.DisplayName))
        {
            throw new ArgumentNullException("DisplayName");
        }

        IUserSource userSource = _userService.CreateUserSource(request.Username, request.DisplayName, null, null, null, _tokenGenerator.Generate(), null);
        if (!userSource.ValidateEmail())
        {
            throw new ArgumentValidationException("Invalid email address.");
        }

        // Validate RoleIds
        var validRoleIds = ServerRole.All
            .Where(r => r.DisplayOrder.HasValue)
            .Select(r => r.ServerRoleId)
            .ToHashSet();

        // An empty role list is rejected, as is any ID outside the roles that have a DisplayOrder;
        // the message lists every requested ID, not only the invalid ones.
        if (!request.RoleIds.Any() || !request.RoleIds.All(id => validRoleIds.Contains(id)))
        {
            throw new ArgumentValidationException("Invalid role ID(s): " + string.Join(", ", request.RoleIds));
        }

        // Get permissions default server role ID
        int defaultRoleId = _globalAppSettings.GetSnapshot().GetPermissionsDefaultServerRoleId();

        // Create user
        ServerUser user = await _userService.CreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);

        // Assign roles (skip default role)
        foreach (var roleId in request.RoleIds.Where(id => id != defaultRoleId))
        {
            // The configured default role is never added as a membership: with RoleIds [2, 5] and
            // default 2, only role 5 is added, and a request holding only the default role adds
            // none.
            await _serverRoleDatabase.AddMembersAsync(
                new ResourceRoleKey(ResourceKey.Server, roleId),
                cancellationToken,
                user.UserId
            ).ConfigureAwait(false);
        }

        // Get allowed operations for response
        var operations = await _userService.GetAllowedOperationsAsync(
            user,
            _userAccessor.User.UserId,
            cancellationToken
        ).ConfigureAwait(false);

        // The stored lock secret is decrypted here only to build the set-password URL sent back in
        // the response.
        string unprotectedSecret = EncryptionHelper.Decrypt(user.LockSecret);

        // A null email becomes an empty string, the flag compares the new user's ID with the
        // caller's, and operations are sent as their ToString text.
        return new CreateUserResponse(
            new UserManagementUserModel(
                user.UserId,
                user.Username,
                user.Email ?? string.Empty,
                user.DisplayName,
                _mailUrlBuilder.GetSetPasswordUrl(unprotectedSecret),
                user.ActiveStatus,
                user.UserType,
                user.UserId == _userAccessor.User.UserId,
                operations.Select(op => op.ToString()).ToArray()));
    }
}
