using Autofac;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Settings.Migrations;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server;

public static class ServerConfigurationExtensions
{
    /// <summary>
    /// The server's modules and the services that no module registers.
    /// </summary>
    public static ContainerBuilder RegisterServer(this ContainerBuilder builder)
    {
        builder.RegisterModule<HostingModule>();
        builder.RegisterModule<WebModule>();
        builder.RegisterModule<ClientStatesModule>();
        builder.RegisterClient();

        builder.RegisterType<ClientSettingsCache>().As<IClientSettingsCache>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<DefaultSettingsMigrationService>();

        return builder;
    }
}
