/*
 * Wires UI requests into the ASP.NET Core pipeline. A middleware authenticates UI calls, and
 * remote requests are served at "ui-api/requests" behind an authorization filter.
 */
using Oblatix.CyveTor.Shared.Ipc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Oblatix.CyveTor.Server.Ui;

public static class UiConfigurationExtensions
{
    public static IApplicationBuilder UseUiRequestsAuthentication(this IApplicationBuilder app)
    {
        return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
    }

    public static RouteHandlerBuilder MapUiRequests(this IEndpointRouteBuilder endpoints)
    {
        return endpoints.MapRemoteRequests("ui-api/requests")
                        .AddEndpointFilter<UiRequestAuthorizationFilter>();
    }
}
