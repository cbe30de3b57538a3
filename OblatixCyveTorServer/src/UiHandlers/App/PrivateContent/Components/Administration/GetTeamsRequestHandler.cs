/*
 * Answers a GetTeamsRequest. It first checks the caller's token for the GetTeams operation, then
 * loads every team from the team database. Each team is projected into a summary model.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration
{
    public class GetTeamsRequestHandler : IRequestHandler<GetTeamsRequest, GetTeamsResponse>
    {
        private readonly TeamDatabase _teamDatabase;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        public GetTeamsRequestHandler(TeamDatabase teamDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            _teamDatabase = teamDatabase;
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        public async Task<GetTeamsResponse> Handle(GetTeamsRequest request, CancellationToken cancellationToken)
        {
            // The authorization check comes before the database is queried.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.GetTeams);
            var teams = await _teamDatabase.GetAllAsync(cancellationToken);
            // Count is the length of the team's Members array, and IsExternal is true whenever
            // Source is non-null. For example, a team with three members and no Source gives Count
            // 3 and IsExternal false.
            return new GetTeamsResponse(teams.Select((Team t) => new GetTeamModel(t.TeamId, t.Name, t.Members.Length, t.Source != null)).ToArray());
        }
    }
}
