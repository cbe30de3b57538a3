/*
 * Sets up the web host on top of a container that is built beforehand. ConfigureServices registers
 * data protection, cookie or Windows authentication, authorization policies, MVC with Newtonsoft
 * JSON, Blazor components, feature flags and MCP, plus any plug-in controllers. It then returns an
 * Autofac provider over a child scope of Container that holds these registrations. Configure
 * builds the request pipeline in order: proxy handling, static files, the server's own middleware,
 * and a handler that maps known exceptions to status codes. After that come routing,
 * authentication, user context, authorization, antiforgery and the endpoints. Container must be
 * set, and ApplicationParts filled, before ConfigureServices runs.
 */
using System.Reflection;
using Autofac;
using System.ComponentModel.DataAnnotations;
using System.Security;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.StaticWebAssets;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Mcp;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Server.ServerVersioning;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Ipc;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Server.Hosting;

public class Startup
{
    /// <summary>
    /// Serves the framework's static files (such as _framework/blazor.web.js) from where the
    /// build keeps them; a published program has them in its web root.
    /// </summary>
    public Startup(IWebHostEnvironment environment, IConfiguration configuration)
    {
        StaticWebAssetsLoader.UseStaticWebAssets(environment, configuration);
    }

    /// <summary>
    /// The program's container, built before the host; the host's services are added in a child
    /// scope of it.
    /// </summary>
    public static IContainer Container { get; set; }

    /// <summary>
    /// Further assemblies (the plug-ins) whose controllers are served.
    /// </summary>
    public static ICollection<Assembly> ApplicationParts { get; } = new List<Assembly>();

    /// <summary>
    /// Container must already be set, because both the authentication choice and the MCP setup read
    /// global settings from it.
    /// </summary>
    public IServiceProvider ConfigureServices(IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        // The keys are persisted under the data folder, so auth cookies and antiforgery tokens
        // stay readable after a restart.
        services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(HostEnvironment.DataFolder, "keys")));

        // Windows authentication is chosen only on Windows, outside the cloud, and when the global
        // setting names Windows. In every other case cookies are the default scheme.
        var windowsAuthentication = OperatingSystem.IsWindows() && HostEnvironment.Type != HostEnvironmentType.Cloud
                                    && Container.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().AuthenticationType() == "Windows";
        // The cookie scheme is registered in both cases; only the default scheme changes.
        services.AddAuthentication(windowsAuthentication ? HttpSysDefaults.AuthenticationScheme : ServerAuthenticationSchemes.Cookies)
            .AddCookie(ServerAuthenticationSchemes.Cookies, options =>
            {
                options.Cookie.Name = "CyveTor.Auth";
                // The UI and the API answer with status codes rather than redirects.
                options.Events.OnRedirectToLogin = context => SetStatusCode(context.Response, StatusCodes.Status401Unauthorized);
                options.Events.OnRedirectToAccessDenied = context => SetStatusCode(context.Response, StatusCodes.Status403Forbidden);
            });
        services.AddAuthorization(options =>
        {
            // On a cloud host this policy fails for every user, whatever their claims.
            options.AddPolicy("IsNotCloud", policy => policy.RequireAssertion(_ => HostEnvironment.Type != HostEnvironmentType.Cloud));
            // Only asks for a signed-in user.
            options.AddPolicy("McpTools", policy => policy.RequireAuthenticatedUser());
        });

        var mvc = services.AddControllersWithViews()
            .AddNewtonsoftJson(options => JsonSettings.Apply(options.SerializerSettings));

        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddFeatureManagement();
        // Reads settings from Container, because the host's own service provider does not exist
        // until the end of this method.
        services.AddServerMcp(Container.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope());

        // Only assemblies already in ApplicationParts at this point are registered; any added
        // later are missed.
        foreach (var assembly in ApplicationParts)
        {
            mvc.AddApplicationPart(assembly);
        }

        // The host's registrations go into a child lifetime scope, so they can also resolve the
        // container's services. The returned provider replaces the default one.
        return new AutofacServiceProvider(Container.BeginLifetimeScope(builder => builder.Populate(services)));
    }

    public void Configure(IApplicationBuilder app)
    {
        // The proxy lists are read once here and passed as values, so later changes to those
        // settings do not reach the middleware.
        var settings = app.ApplicationServices.GetRequiredService<GlobalAppSettings>().GetSnapshotForGlobalScope();

        app.UseReverseProxy(settings.Get<string[]>("web.reverseProxy.knownProxies"), settings.Get<string[]>("web.reverseProxy.knownNetworks"));
        // Files found here are answered at once and skip all the middleware below, including the
        // version checks and user context.
        app.UseStaticFiles();
        app.UseMiddleware<ServerStartingMiddleware>();
        app.UseMiddleware<RequestDecompressionMiddleware>();
        app.UseMiddleware<ApiHomeMiddleware>();
        app.UseMiddleware<ContentFormatSelectorMiddleware>();
        app.UseMiddleware<MinServerVersionCheckMiddleware>();
        app.UseMiddleware<AddServerVersionMiddleware>();
        app.UseMiddleware<ClientContextMiddleware>();
        // Something missing (NotFoundException) is answered with 404, a change against changed
        // data (ConcurrencyValidationException) with 409, a missing right (SecurityException)
        // with 403, invalid input (ValidationException) with 400.
        app.Use(async (context, next) =>
        {
            try
            {
                // The when filters let an exception propagate once the response has started,
                // because its status can no longer be changed.
                await next(context);
            }
            catch (NotFoundException e) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                await context.Response.WriteAsync(e.Message);
            }
            catch (ConcurrencyValidationException e) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = StatusCodes.Status409Conflict;
                await context.Response.WriteAsJsonAsync(new { code = e.Code, message = e.Message });
            }
            catch (SecurityException) when (!context.Response.HasStarted)
            {
                // The 403 is sent with an empty body, unlike the other three cases.
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
            }
            catch (ValidationException e) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsync(e.Message);
            }
        });
        app.UseMcpContentTypeHandling();
        app.UseRouting();
        // Runs after UseRouting and before UseAuthorization, the order ASP.NET Core needs for
        // endpoint authorization to see the user.
        app.UseAuthentication();
        app.UseUiRequestsAuthentication();
        // Shared reports run as their owner, and static files need no user.
        app.UseWhen(context => !SharedReportRequestHelper.IsSharedReportUrl(context.Request.Path) && !SharedReportRequestHelper.IsStaticContent(context.Request.Path),
            branch => branch.UseMiddleware<UserContextMiddleware>());
        app.UseMiddleware<AddClientSettingsEtagMiddleware>();
        app.UseAuthorization();
        // Placed after authentication and authorization, as ASP.NET Core requires for antiforgery.
        app.UseAntiforgery();
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapUiRequests();
            endpoints.MapControllers();
            endpoints.MapMcpEndpoints();
            // The setup pages (Blazor, rendered interactively on the server).
            endpoints.MapStaticAssets();
            endpoints.MapRazorComponents<App>().AddInteractiveServerRenderMode();
            // The browser's stream of server-sent events for the signed-in user.
            endpoints.MapGet("ui-api/events", (HttpContext context, SseSender sseSender, IUserAccessor userAccessor) =>
                sseSender.StreamAsync(userAccessor.User.UserId, context.Response, context.RequestAborted)).RequireAuthorization();
        });
    }

    /// <summary>
    /// Sets only the status and completes, so the response has an empty body instead of a login or
    /// access-denied redirect.
    /// </summary>
    private static Task SetStatusCode(HttpResponse response, int statusCode)
    {
        response.StatusCode = statusCode;
        return Task.CompletedTask;
    }
}
