/*
 * Finds Windows accounts by name or SID and loads their display details. Names are translated to a
 * SID and back to an account name, producing a WindowsUser whose details callback is this finder's
 * GetUserDetailsAsync. An account that fails to translate yields null. Details are looked up on a
 * background thread, first on the local machine and then in the domain, with errors logged and
 * swallowed.
 */
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Windows;
using ContextType = System.DirectoryServices.AccountManagement.ContextType;

namespace Oblatix.CyveTor.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser? Find(string username)
    {
        var securityUsername = username.Contains('\\') || username.Contains('@')
            ? username
            : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username;

        var ntAccount = new NTAccount(securityUsername);
        try
        {
            return FindByIdentityReference(ntAccount.Translate(typeof(SecurityIdentifier)));
        }
        catch (SystemException)
        {
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser? FindBySecurityId(string securityIdentifier)
    {
        // Unlike Find, a malformed SID string throws from the SecurityIdentifier constructor
        // instead of returning null.
        return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            try
            {
                // Machine is tried before Domain. The first result with a non-null Name wins, and
                // if neither has one the result is null.
                ContextType[] contextTypes = { ContextType.Machine, ContextType.Domain };

                foreach (var contextType in contextTypes)
                {
                    // Cancellation is checked before and after each lookup because the directory
                    // lookup itself takes no token.
                    cancellationToken.ThrowIfCancellationRequested();
                    var userDetails = GetUserDetails(securityIdentifier, contextType);
                    cancellationToken.ThrowIfCancellationRequested();

                    if(userDetails?.Name != null)
                    {
                        return userDetails;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails? GetUserDetails(string securityIdentifier, ContextType contextType)
    {
        try
        {
            using (var principalContext = new PrincipalContext(contextType))
            {
                var userPrincipal = UserPrincipal.FindByIdentity(principalContext, securityIdentifier);

                if (userPrincipal != null)
                {
                    // When DisplayName is unset, the principal's Name is used instead.
                    return new UserDetails(userPrincipal.DisplayName ?? userPrincipal.Name, userPrincipal.EmailAddress);
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser? FindByIdentityReference(IdentityReference sid)
    {
        try
        {
            var translatedToAccount = sid.Translate(typeof(NTAccount));

            return new WindowsUser(sid.ToString(), translatedToAccount.Value, GetUserDetailsAsync);
        }
        catch (IdentityNotMappedException)
        {
            return null;
        }
    }
}
