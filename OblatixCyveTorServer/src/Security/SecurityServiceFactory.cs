/*
 * Chooses an ISecurityService per call. An explicit authentication type wins; otherwise the type
 * comes from the current settings snapshot.
 */
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Security;

public class SecurityServiceFactory(
    GlobalAppSettings appSettings,
    Func<CyveTorSecurity> createCyveTorSecurity,
    Func<WindowsSecurity>? createWindowsSecurity = null)
{
    public ISecurityService Create(string? authenticationType = null)
    {
        var authType = authenticationType ?? appSettings.GetSnapshot()
            .GetAuthenticationTypeOrDefault();

        // Matching is exact and case-sensitive, so "windows" falls through to the unknown-type
        // error.
        return authType switch
        {
            "CyveTor" => createCyveTorSecurity(),
            "Windows" when createWindowsSecurity != null
                           && OperatingSystem.IsWindows() => createWindowsSecurity(),
            "Windows" => throw new InvalidOperationException("Windows Security is supported only on Windows"),
            _ => throw new InvalidOperationException($"Unknown authentication type: {authType}")
        };
    }
}
