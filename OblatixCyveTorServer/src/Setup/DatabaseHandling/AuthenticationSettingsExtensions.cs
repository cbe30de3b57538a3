using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public static class AuthenticationSettingsExtensions
{
    /// <summary>
    /// The sign-in method of a settings view that may lack the defaults (such as the settings
    /// file): no value means Windows.
    /// </summary>
    public static string GetAuthenticationTypeOrDefault(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<string?>("web.authentication.type") ?? "Windows";
    }

    public static bool IsWindowsAuthentication(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetAuthenticationTypeOrDefault() == "Windows";
}
