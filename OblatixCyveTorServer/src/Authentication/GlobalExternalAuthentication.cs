namespace Oblatix.CyveTor.Server.Authentication;

/// <summary>
/// The sign-in methods that are not the server's own (its name is the value of
/// web.authentication.type).
/// </summary>
public enum GlobalExternalAuthentication
{
    Windows,
    OpenIdConnect
}
