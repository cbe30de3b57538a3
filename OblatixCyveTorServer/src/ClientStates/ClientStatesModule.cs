/*
 * Registers one ClientStateContainer shared by every request for the application's lifetime.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStatesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ClientStateContainer>().SingleInstance();
    }
}
