/*
 * Registers the hosting types with Autofac: the startup state accessor and the web host as single
 * shared instances, and the request wrapper, which reads the current request when built, once per
 * lifetime scope.
 */
using Autofac;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class HostingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartupServicesStateAccessor>()
                .SingleInstance();

            builder.RegisterType<AspNetWebListenerWebHost>()
                .As<IWebHost>()
                .SingleInstance();
            builder.RegisterType<AspNetWebRequest>()
                .As<IWebRequest>()
                .InstancePerLifetimeScope();
        }
    }
}
