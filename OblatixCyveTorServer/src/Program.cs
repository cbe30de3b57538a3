/*
 * Starts the server and keeps it running until SIGINT or SIGTERM arrives or a startup service
 * fails. Start sets the data folder and file log, initialises the core and reports databases and
 * loads the stored settings. It then builds the Autofac container from the server, shared library
 * and plug-in assemblies, configures the document databases, migrates default settings and starts
 * the web host. Main polls once a second, then stops the host with a reason and returns the exit
 * code.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Settings.Migrations;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server;

public static class Program
{
    /// <summary>
    /// The exit code is 1 when the host does not start or a startup service fails, and 0 after a
    /// requested stop.
    /// </summary>
    public static int Main(string[] args)
    {
        using var stopRequested = new ManualResetEventSlim();
        // Both registrations are disposed when Main returns, which unregisters the handlers.
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
        var webHost = Start(args);

        if (webHost == null)
        {
            return 1;
        }

        var startupState = Startup.Container.Resolve<StartupServicesStateAccessor>();

        // A failed startup service stops the server as well.
        while (!stopRequested.Wait(TimeSpan.FromSeconds(1)) && startupState.State != StartupServicesState.Failed)
        {
        }

        var failed = startupState.State == StartupServicesState.Failed;
        // The reason says whether a failure or a signal ended the wait.
        webHost.Stop(failed ? "Startup failed" : "Stop requested");
        return failed ? 1 : 0;

        void OnSignal(PosixSignalContext context)
        {
            // Setting Cancel stops the runtime's default termination, so the loop above can stop
            // the host itself.
            context.Cancel = true;
            stopRequested.Set();
        }
    }

    /// <summary>
    /// Reads the command line and the settings, builds the container and starts the web host.
    /// Returns null when the host could not start.
    /// </summary>
    public static IWebHost? Start(string[] args)
    {
        var arguments = new ServerStartupArguments(args);
        var appSettings = new GlobalAppSettings(arguments.SettingsFile);

        // The command line wins, then the dataFolder setting, then the existing default;
        // GetFullPath turns a relative folder into an absolute one against the current directory.
        HostEnvironment.DataFolder = Path.GetFullPath(arguments.DataFolder
                                                      ?? appSettings.GetSnapshotForGlobalScope().Get<string>("dataFolder")
                                                      ?? HostEnvironment.DataFolder);
        SystemInfo.Current = new SystemInfo(typeof(Program).Assembly);

        // This must follow the data folder choice, because logs go to its logs subfolder.
        var fileLoggerWriter = new FileLoggerWriter(Path.Combine(HostEnvironment.DataFolder, "logs"));
        ApplicationLog.Writer = fileLoggerWriter;

        var (databaseUpgrades, documentDatabase, activityReportDatabase) = InitializeDatabases(appSettings);
        var plugins = LoadPlugins();
        var builder = new ContainerBuilder();

        builder.RegisterInstance(arguments);
        builder.RegisterInstance(appSettings);
        // This is not a single instance, so every resolution takes a new snapshot of the settings.
        builder.Register(_ => appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        // As a single instance, the host configuration is read from the settings once, at first
        // resolution.
        builder.Register(_ => new WebHostConfiguration(appSettings.GetSnapshotForGlobalScope())).SingleInstance();
        builder.RegisterInstance(databaseUpgrades);
        builder.RegisterInstance(documentDatabase);
        builder.RegisterInstance(activityReportDatabase).As<IActivityReportDatabase>();
        builder.RegisterShared();
        builder.RegisterServer();
        // Each plug-in registers its services (and its IConnectionProvider) in an Autofac module.
        builder.RegisterAssemblyModules(plugins);
        // Every IStartupService type in the server and plug-in assemblies is registered under that
        // interface.
        builder.RegisterAssemblyTypes([typeof(Program).Assembly, ..plugins])
            .AssignableTo<IStartupService>()
            .As<IStartupService>();

        // Requests and their handlers come from the server, the shared library and the plug-ins.
        Assembly[] requestAssemblies = [typeof(Program).Assembly, typeof(SharedDesktopConfigurationExtensions).Assembly, ..plugins];
        builder.RegisterInstance(new RequestTypeCache(requestAssemblies));
        // Every closed IRequestHandler<,> implementation in those assemblies is registered as its
        // handler interface.
        builder.RegisterAssemblyTypes(requestAssemblies).AsClosedTypesOf(typeof(IRequestHandler<,>));

        var container = builder.Build();
        // Databases are configured and settings migrated after the build but before the host
        // starts.
        container.Resolve<IEnumerable<IDocumentDatabase>>().Each(d => d.Configure());
        container.Resolve<DefaultSettingsMigrationService>().MigrateAsync().GetAwaiter().GetResult();

        // The host receives the container itself as a typed parameter.
        var webHost = container.Resolve<IWebHost>(TypedParameter.From<IContainer>(container));

        webHost.Initialize<Startup>(plugins, fileLoggerWriter);

        // A host that fails to start yields null, which Main turns into exit code 1.
        return webHost.Start() ? webHost : null;
    }

    /// <summary>
    /// Creates the core and reports databases when missing, records their schema versions and
    /// loads the stored settings.
    /// </summary>
    private static (DatabaseUpgrades, DocumentDatabase, ActivityReportDatabase) InitializeDatabases(GlobalAppSettings appSettings)
    {
        var settings = appSettings.GetSnapshotForGlobalScope().GetDynamicSettings();
        var databaseUpgrades = new DatabaseUpgrades();
        var documentDatabase = new DocumentDatabase(DatabaseConnectionInfo.FromSettings(settings, "core", "database.connectionString"));
        var reportsDatabase = DatabaseConnectionInfo.FromSettings(settings, "reports", "reporting.database.connectionString");

        var activityReportDatabase = new ActivityReportDatabase(reportsDatabase);

        // Both databases are initialised with the same DatabaseUpgrades before the settings switch
        // to the document database, so the settings are read from a database that is already
        // initialised.
        documentDatabase.InitializeAsync(databaseUpgrades, CancellationToken.None).GetAwaiter().GetResult();
        activityReportDatabase.InitializeAsync(databaseUpgrades, CancellationToken.None).GetAwaiter().GetResult();
        appSettings.UseDatabaseAsync(documentDatabase, CancellationToken.None).GetAwaiter().GetResult();

        return (databaseUpgrades, documentDatabase, activityReportDatabase);
    }

    /// <summary>
    /// The plug-ins are the assemblies in the plugins folder beside the program.
    /// </summary>
    private static Assembly[] LoadPlugins()
    {
        // The folder is relative to the program's folder, not the current directory.
        var folder = Path.Combine(AppContext.BaseDirectory, "plugins");

        // No plugins folder means no plug-ins; otherwise each .dll is loaded in the order GetFiles
        // returns.
        return Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.dll").Select(Assembly.LoadFrom).ToArray()
            : [];
    }
}
