/*
 * Maps the team ids asked for to team names, comparing ids as strings. Ids with no matching team
 * are left out, and all teams are read once per call.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Names teams for the role lists.
/// </summary>
public class TeamResourceNameProvider(TeamDatabase teamDatabase) : IResourceNameProvider
{
    public ResourceType Key => ResourceType.Team;

    public async Task<IReadOnlyDictionary<string, string>> GetResourceNamesAsync(IEnumerable<string> ids, CancellationToken cancellationToken)
    {
        var wanted = ids.ToHashSet();
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return teams.Where(t => wanted.Contains(t.TeamId.ToString())).ToDictionary(t => t.TeamId.ToString(), t => t.Name);
    }
}
