/*
 * Sets or clears a user's primary team. Handle checks the ManageUsers token, loads the target
 * user, and checks the caller's SetPrimaryTeam permission on that user. When a team is given, it
 * also checks that the team accepts the user before the user service writes the change. Each check
 * after the token assertion ends by returning Unit, so the caller cannot tell a refusal from a
 * success.
 */
using Oblatix.CyveTor.Server.PrimaryTeams;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

/// <summary>
/// A null TeamId asks to clear the primary team.
/// </summary>
[UiRequest]
public record SetPrimaryTeamRequest(int UserId, int? TeamId) : IRequest<Unit>;

public class SetPrimaryTeamRequestHandler : IRequestHandler<SetPrimaryTeamRequest, Unit>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserAccessor _userAccessor;
    private readonly IUserService _userService;
    private readonly IUserDatabase _userDatabase;
    private readonly TeamDatabase _teamDatabase;

    /// <summary>Initializes a new instance of the <see cref="SetPrimaryTeamRequestHandler" /> class.</summary>
    /// <param name="authorizationTokenAccessor">The Authorization token accessor.</param>
    /// <param name="userAccessor">The user accessor.</param>
    /// <param name="userService">The user service.</param>
    /// <param name="userDatabase">The user database.</param>
    /// <param name="teamDatabase">The team database.</param>
    public SetPrimaryTeamRequestHandler(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserAccessor userAccessor,
        IUserService userService,
        IUserDatabase userDatabase,
        TeamDatabase teamDatabase)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userService = userService;
        _userDatabase = userDatabase;
        _teamDatabase = teamDatabase;
    }

    /// <inheritdoc />
    public async Task<Unit> Handle(SetPrimaryTeamRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        var user = await _userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        // Requests that would change nothing stop here, before any permission check or write. For
        // example, PrimaryTeamId 5 with TeamId 5 stops here, and so do both values being null.
        if (user == null || user.PrimaryTeamId == request.TeamId)
            return Unit.Value;

        var canEditPrimaryTeam = await _userService.CheckAllowedOperationsAsync(user, _userAccessor.User.UserId, ServerUserOperation.SetPrimaryTeam, cancellationToken).ConfigureAwait(false);
        if (!canEditPrimaryTeam)
            return Unit.Value;

        if (request.TeamId != null)
        {
            var team = await _teamDatabase.GetAsync(request.TeamId.Value, cancellationToken).ConfigureAwait(false);
            // A team id with no stored team gives null, and the != true comparison treats that the
            // same as the team refusing the user.
            if (team?.CanBePrimaryTeamForUser(request.UserId) != true)
                return Unit.Value;
        }

        // Clearing skips the team lookup. So PrimaryTeamId 3 with a null TeamId goes straight to
        // SetPrimaryTeamAsync(userId, null).
        await _userService.SetPrimaryTeamAsync(request.UserId, request.TeamId, cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
