using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientEnvironmentHandling;

public static class HttpContextExtensions
{
    private const string HeaderPrefix = "CyveTor-Env-";

    /// <summary>
    /// The device a request comes from, as the client describes it in CyveTor-Env-* headers
    /// (CyveTor-Env-EnvironmentId gives "environmentId"), with the address it connected from as
    /// "deviceAddress".
    /// </summary>
    public static SystemEnvironment GetClientEnvironment(this HttpContext context)
    {
        var environment = new SystemEnvironment();

        foreach (var header in context.Request.Headers.Where(h => h.Key.StartsWith(HeaderPrefix, StringComparison.OrdinalIgnoreCase)))
        {
            var name = header.Key[HeaderPrefix.Length..];
            environment.Add(char.ToLowerInvariant(name[0]) + name[1..], header.Value.ToString());
        }

        environment.Add("deviceAddress", context.Connection.RemoteIpAddress?.ToString() ?? "");
        return environment;
    }
}
