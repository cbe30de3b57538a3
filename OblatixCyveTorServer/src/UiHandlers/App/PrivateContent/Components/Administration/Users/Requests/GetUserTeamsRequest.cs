/*
 * Lists the teams a user may have as primary team, sorted by name, with the user's current primary
 * team when it is among them. The handler checks the caller's ManageUsers permission and loads the
 * user, failing validation if the user is absent. It then keeps only the teams that pass
 * CanBePrimaryTeamForUser.
 */
using Oblatix.CyveTor.Server.PrimaryTeams;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.View)]
public record GetUserTeamsRequest(int UserId) : IRequest<GetUserTeamsResponse>;

public record GetUserTeamsResponse(TeamModel[] Teams, int? PrimaryTeamId);

public record TeamModel(int TeamId, string Name);

public class GetUserTeamsRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserDatabase userDatabase, TeamDatabase teamDatabase) : IRequestHandler<GetUserTeamsRequest, GetUserTeamsResponse>
{
    public async Task<GetUserTeamsResponse> Handle(GetUserTeamsRequest request, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        var user = await userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        if (user is null)
        {
            throw new OperationValidationException($"User with ID {request.UserId} not found.");
        }

        var allTeams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var teams = allTeams
            .Where(t => t.CanBePrimaryTeamForUser(request.UserId))
            .Select(t => new TeamModel(t.TeamId, t.Name))
            .OrderBy(t => t.Name)
            .ToArray();

        // The stored primary team is returned only when it is in the filtered list, so a primary
        // team the user can no longer hold comes back as null. For example, PrimaryTeamId 7 with
        // teams {3, 5} yields null.
        var primaryTeamId = user.PrimaryTeamId is { } id && teams.Any(t => t.TeamId == id) ? user.PrimaryTeamId : null;

        return new GetUserTeamsResponse(teams, primaryTeamId);
    }
}
