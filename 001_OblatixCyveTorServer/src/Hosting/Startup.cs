using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.ServerVersioning;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Server.Hosting;

public class Startup
{
    /// <summary>
    /// The program's container, built before the host; the host's services are added in a child
    /// scope of it.
    /// </summary>
    public static IContainer Container { get; set; }

    /// <summary>
    /// Further assemblies (the plug-ins) whose controllers are served.
    /// </summary>
    public static ICollection<Assembly> ApplicationParts { get; } = new List<Assembly>();

    public IServiceProvider ConfigureServices(IServiceCollection services)
    {
        services.AddHttpContextAccessor();

        var mvc = services.AddControllersWithViews()
            .AddNewtonsoftJson(options => JsonSettings.Apply(options.SerializerSettings));

        foreach (var assembly in ApplicationParts)
        {
            mvc.AddApplicationPart(assembly);
        }

        return new AutofacServiceProvider(Container.BeginLifetimeScope(builder => builder.Populate(services)));
    }

    public void Configure(IApplicationBuilder app)
    {
        var settings = app.ApplicationServices.GetRequiredService<GlobalAppSettings>().GetSnapshotForGlobalScope();

        app.UseReverseProxy(settings.Get<string[]>("web.reverseProxy.knownProxies"), settings.Get<string[]>("web.reverseProxy.knownNetworks"));
        app.UseStaticFiles();
        app.UseMiddleware<ServerStartingMiddleware>();
        app.UseMiddleware<RequestDecompressionMiddleware>();
        app.UseMiddleware<ApiHomeMiddleware>();
        app.UseMiddleware<ContentFormatSelectorMiddleware>();
        app.UseMiddleware<MinServerVersionCheckMiddleware>();
        app.UseMiddleware<AddServerVersionMiddleware>();
        app.UseMiddleware<ClientContextMiddleware>();
        app.UseRouting();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
