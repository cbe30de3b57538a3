/*
 * Registers one shared client-context accessor instance in Autofac, exposed both as the scope
 * factory and as the accessor interface.
 */
using Autofac;
using Oblatix.CyveTor.Shared.Client;

namespace Oblatix.CyveTor.Server.Client;

public static class ClientConfigurationExtensions
{
    public static ContainerBuilder RegisterClient(this ContainerBuilder builder)
    {
        builder.RegisterType<ClientContextAccessor>().As<IClientContextScopeFactory>().As<IClientContextAccessor>().SingleInstance();

        return builder;
    }
}
