/*
 * Registers the web source plug-in's services with Autofac. Data access, the data provider and the
 * activity reader are singletons; the settings service and connection provider live per lifetime
 * scope. One ConnectionUrls built from the plug-in id is passed to the latter two, so their action
 * URLs share one base.
 */
using Autofac;
using CyveTor.Server.Plugins.WebSource.DataAccess;
using CyveTor.Server.Plugins.WebSource.Settings;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.Timelines.ExternalSources;

namespace CyveTor.Server.Plugins.WebSource;

/// <summary>
/// The plug-in's services: its connections, settings form and the reader of the timelines with
/// source "CyveTor/WebSource".
/// </summary>
public class WebSourceModule : Module
{
    public const string PluginId = "webSource";

    protected override void Load(ContainerBuilder builder)
    {
        var connectionUrls = new ConnectionUrls(PluginId);
        builder.RegisterType<DataAccessApi>().SingleInstance();
        builder.RegisterType<DataProvider>().SingleInstance();
        // Keyed by the timeline source key, so this reader is resolved for timelines of that
        // source.
        builder.RegisterType<ActivityReader>().Keyed<IExternalSourceActivityReader>(SettingsService.DefaultTimelineSourceKey).SingleInstance();
        builder.RegisterType<SettingsService>().WithParameter(TypedParameter.From(connectionUrls)).InstancePerLifetimeScope();
        builder.RegisterType<WebSourceConnectionProvider>().WithParameter(TypedParameter.From(connectionUrls)).As<IConnectionProvider>().InstancePerLifetimeScope();
    }
}
