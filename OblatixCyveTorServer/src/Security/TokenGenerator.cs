/*
 * Produces random tokens as 32 hex digits from a new GUID.
 */
namespace Oblatix.CyveTor.Server.Security;

public class TokenGenerator
{
    public string Generate()
        => Guid.NewGuid().ToString("N");
}
