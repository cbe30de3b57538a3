/*
 * Middleware that rewrites a request for the site root to /api when ApiHelper classifies it as an
 * API request. All other requests pass through unchanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class ApiHomeMiddleware
{
    private readonly RequestDelegate _next;

    public ApiHomeMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task Invoke(HttpContext context)
    {
        if (string.IsNullOrEmpty(context.Request.Path) || context.Request.Path == "/")
        {
            if (context.Request.IsApiRequest())
            {
                // The rewrite only affects endpoint matching if this middleware runs before
                // routing.
                context.Request.Path = "/api";
            }
        }

        return _next.Invoke(context);
    }
}
