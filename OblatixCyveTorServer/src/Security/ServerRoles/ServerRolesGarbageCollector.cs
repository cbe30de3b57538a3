/*
 * At start, finds role members whose resource is a team id that is missing from the team database,
 * and removes them, with one call per resource role. Stopping does nothing.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// At start, removes the role members of teams that no longer exist.
/// </summary>
public class ServerRolesGarbageCollector(ServerRoleDatabase serverRoleDatabase, TeamDatabase teamDatabase) : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Ids are compared as strings, because resource key ids are strings.
        var teamIds = (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Select(t => t.TeamId.ToString())
            .ToHashSet();
        var members = await serverRoleDatabase.GetServerRoleMembersAsync(cancellationToken).ConfigureAwait(false);

        // Grouping by role gives one update, and one notification, per orphaned role. Removing all
        // of a role's members deletes its document.
        foreach (var orphans in members
                     .Where(m => m.ResourceRoleKey.ResourceKey.Type == ResourceType.Team && !teamIds.Contains(m.ResourceRoleKey.ResourceKey.Id))
                     .GroupBy(m => m.ResourceRoleKey))
        {
            await serverRoleDatabase.RemoveMembersAsync(orphans.Key, cancellationToken, orphans.Select(m => m.MemberId).ToArray()).ConfigureAwait(false);
        }

        return StartupServiceStartResult.Ok;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
