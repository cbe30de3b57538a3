using Autofac;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

/// <summary>
/// The program opens its databases before it starts, so their services are always there.
/// </summary>
public class SetupDatabaseServiceProvider(ILifetimeScope lifetimeScope) : ISetupDatabaseServiceProvider
{
    public bool IsInitialized => true;

    public object? GetService(Type serviceType) => lifetimeScope.ResolveOptional(serviceType);
}
