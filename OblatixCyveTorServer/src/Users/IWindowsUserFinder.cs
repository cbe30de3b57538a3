using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Finds Windows and Active Directory accounts.
/// </summary>
public interface IWindowsUserFinder
{
    WindowsUser? Find(string username);

    WindowsUser? FindBySecurityId(string securityId);

    Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken);
}
