/*
 * For signed-in users whose Accept header is the v3 vendor media type, adds the user's current
 * client settings ETag to the response headers, then passes the request on.
 */
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class AddClientSettingsEtagMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IClientSettingsCache _clientSettingsCache;

    public AddClientSettingsEtagMiddleware(RequestDelegate next, IClientSettingsCache clientSettingsCache)
    {
        _next = next;
        _clientSettingsCache = clientSettingsCache;
    }

    public async Task Invoke(HttpContext context, IUserAccessor userAccessor)
    {
        if (userAccessor.HasValue)
        {
            // StringValues equality is exact and ordinal, so several Accept values or extra media
            // type parameters do not match.
            if (context.Request.Headers["Accept"].Equals("application/vnd.cyvetor.v3+json"))
            {
                context.Response.Headers["CyveTor-Env-ClientSettings-ETag"] = _clientSettingsCache.Get(userAccessor.User.UserId).Etag;
            }
        }

        await _next(context);
    }
}
