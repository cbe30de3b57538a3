/*
 * Lists the users, other than the current one, who are members of any team the current user's
 * token authorizes for the operation.
 */
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// The other members of the teams on which the current user holds an operation.
/// </summary>
public class TeamMembersChecker(TeamDatabase teamDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor)
{
    public async Task<IEnumerable<TeamMember>> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var teamIds = authorizationTokenAccessor.Token.GetAuthorizedTeamIds(operation).ToHashSet();
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // Only whole-user members count (no environment id). Distinct on the record drops a user
        // listed in several teams.
        return teams.Where(t => teamIds.Contains(t.TeamId))
            .SelectMany(t => t.Members)
            .Where(m => m.EnvironmentId == null && m.UserId != userAccessor.User.UserId)
            .Distinct()
            .ToArray();
    }
}
