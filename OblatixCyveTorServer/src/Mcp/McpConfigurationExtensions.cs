/*
 * Wires the MCP server into the host. RegisterServerMcp adds the mediator, screenshot reader and
 * combined-activities reader to Autofac. AddServerMcp, UseMcpContentTypeHandling and
 * MapMcpEndpoints set up the server, the middleware and the /mcp route, and each does nothing when
 * McpEnabled is false. The middleware changes only the request header and then calls next, so it
 * has to be in the pipeline before the MCP endpoint runs. RegisterServerMcp has no enabled check,
 * so its registrations exist even when MCP is off.
 */
using Autofac;
using Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities;
using Oblatix.CyveTor.Server.Mcp.Tools.GetScreenshots;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ModelContextProtocol.AspNetCore;

namespace Oblatix.CyveTor.Server.Mcp;

public static class McpConfigurationExtensions
{
    public static ContainerBuilder RegisterServerMcp(this ContainerBuilder builder)
    {
        // The mediator is scoped, so each lifetime scope gets its own instance, while the
        // screenshot reader is shared process-wide.
        builder.RegisterType<LocalMcpMediator>().As<IMcpMediator>().InstancePerLifetimeScope();
        builder.RegisterType<ServerMcpScreenshotDeviceReader>().As<IMcpScreenshotDeviceReader>().SingleInstance();
        builder.RegisterType<CombinedActivitiesReader>().InstancePerLifetimeScope();
        return builder;
    }

    public static IServiceCollection AddServerMcp(this IServiceCollection services, IGlobalAppSettingsSnapshot appSnapshot)
    {
        // When MCP is off, no MCP server services are added, and the later steps skip their work
        // too.
        if (!appSnapshot.McpEnabled())
        {
            return services;
        }

        services.AddMcpServer()
            .WithHttpTransport(options => options.Stateless = true)
            .WithToolsFromAssembly(typeof(SharedDesktopConfigurationExtensions).Assembly)
            .WithToolsFromAssembly(typeof(ServerConfigurationExtensions).Assembly);
        return services;
    }

    public static IApplicationBuilder UseMcpContentTypeHandling(this IApplicationBuilder app)
    {
        // The settings are read from the root provider once, while the pipeline is built, so
        // changing McpEnabled later has no effect here.
        var appSnapshot = app.ApplicationServices.GetRequiredService<IGlobalAppSettingsSnapshot>();
        if (!appSnapshot.McpEnabled())
        {
            return app;
        }

        app.Use(async (context, next) =>
        {
            // The match is exact, so a header such as "application/octet-stream; charset=utf-8" is
            // left unchanged, and non-MCP paths are never touched.
            if (context.Request.IsMcpRequest() && context.Request.ContentType == "application/octet-stream")
            {
                context.Request.ContentType = "application/json";
            }

            await next();
        });
        return app;
    }

    public static IEndpointRouteBuilder MapMcpEndpoints(this IEndpointRouteBuilder endpoints)
    {
        var appSnapshot = endpoints.ServiceProvider.GetRequiredService<IGlobalAppSettingsSnapshot>();
        if (!appSnapshot.McpEnabled())
        {
            return endpoints;
        }

        endpoints.MapMcp("/mcp").RequireAuthorization("McpTools");
        // An explicit GET on /mcp answers 405 with an empty body, behind the same "McpTools"
        // policy as the MCP route.
        endpoints.MapGet("/mcp", async context =>
        {
            context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            await context.Response.CompleteAsync();
        }).RequireAuthorization("McpTools");
        return endpoints;
    }
}
