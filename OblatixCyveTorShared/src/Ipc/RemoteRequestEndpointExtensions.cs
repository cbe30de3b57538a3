/*
 * Maps one POST route whose last path segment names the request, and hands each call to a
 * RemoteRequestHandler resolved from that request's service scope.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Shared.Ipc;

public static class RemoteRequestEndpointExtensions
{
    /// <summary>
    /// One endpoint for all remote requests: POST {prefix}/{requestName}.
    /// </summary>
    public static RouteHandlerBuilder MapRemoteRequests(this IEndpointRouteBuilder endpoints, string prefix)
    {
        // The prefix is joined as given, so "/api" maps "/api/{requestName}".
        return endpoints.MapPost(prefix + "/{requestName}", (HttpContext context, string requestName) =>
            context.RequestServices.GetRequiredService<RemoteRequestHandler>().HandleAsync(context, requestName));
    }
}
