/*
 * Makes a Windows account an administrator. It finds the account by name, gets or creates its
 * server user, and adds that user to the server's Administrator role.
 */
using System.Runtime.Versioning;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

/// <summary>
/// Windows and Active Directory accounts; the password is the account's own and is not kept.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsSecurity(IUserService userService, ServerRoleDatabase serverRoleDatabase, IWindowsUserFinder windowsUserFinder) : ISecurityService
{
    public async Task<AddAdministratorResult> AddAdministratorAsync(string username, string? password, bool updateExisting, bool writeToConsole, CancellationToken cancellationToken)
    {
        // A blank name, or one the finder doesn't match, ends in Failed.
        var windowsUser = string.IsNullOrWhiteSpace(username) ? null : windowsUserFinder.Find(username);

        if (windowsUser == null)
        {
            if (writeToConsole)
            {
                ConsoleWriter.Error($"Windows account {username} not found.");
            }

            return AddAdministratorResult.Failed;
        }

        // One account goes in, so exactly one user is expected back.
        var user = (await userService.GetOrCreateUsersAsync([windowsUser], cancellationToken).ConfigureAwait(false)).Single();

        await serverRoleDatabase.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), cancellationToken, user.UserId).ConfigureAwait(false);

        if (writeToConsole)
        {
            // Prints the user name as the finder returned it.
            ConsoleWriter.Success($"Administrator {windowsUser.Username} added.");
        }

        return AddAdministratorResult.Ok;
    }
}
