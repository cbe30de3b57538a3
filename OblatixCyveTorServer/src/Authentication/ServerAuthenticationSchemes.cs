/*
 * Holds the name of the server's cookie authentication scheme.
 */
namespace Oblatix.CyveTor.Server.Authentication;

public static class ServerAuthenticationSchemes
{
    public const string Cookies = "CyveTor.Cookies";
}
