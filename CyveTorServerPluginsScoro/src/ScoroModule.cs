/*
 * Registers the Scoro plug-in's services with Autofac. The API client, cache, databases, sync and
 * scheduler are single instances shared by every request. SettingsService and the connection
 * provider live per lifetime scope, and both receive the one ConnectionUrls built here.
 */
using Autofac;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.Reporting.Database;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.Sync;
using CyveTor.Server.Plugins.Scoro.Sync.SyncedTimeEntries;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.TagSources;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// The plug-in's services: its connections and forms, the Scoro API, the tasks offered as tags and
/// the sync of tagged time to Scoro.
/// </summary>
public class ScoroModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        var connectionUrls = new ConnectionUrls(ScoroPlugin.Id);
        // Builds a separate Microsoft DI container only to obtain an IHttpClientFactory, which is
        // then kept as a single instance.
        builder.Register(_ => new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>()).SingleInstance();
        builder.RegisterType<ServerKeyEncryption>().As<ISecretEncryption>().SingleInstance();
        builder.RegisterType<DataAccessApi>().SingleInstance();
        builder.RegisterType<DataProvider>().SingleInstance();
        builder.RegisterType<TagCombinationsCache>().SingleInstance();
        // Registered both as itself and as ITagSource, so both resolve to the same single
        // instance.
        builder.RegisterType<ScoroTagCombinationsUpdater>().AsSelf().As<ITagSource>().SingleInstance();
        builder.RegisterType<ScoroSyncedTimeEntriesDatabase>().SingleInstance();
        builder.RegisterType<ScoroSyncReportDatabase>().SingleInstance();
        builder.RegisterType<ScoroTimeEntriesSync>().SingleInstance();
        builder.RegisterType<SyncScheduler>().SingleInstance();
        // TypedParameter supplies the ConnectionUrls, since the container holds no registration
        // for that type.
        builder.RegisterType<SettingsService>().WithParameter(TypedParameter.From(connectionUrls)).InstancePerLifetimeScope();
        builder.RegisterType<ScoroConnectionProvider>().WithParameter(TypedParameter.From(connectionUrls)).As<IConnectionProvider>().InstancePerLifetimeScope();
    }
}
