/*
 * Autofac module that registers three controller helper classes, each as one instance per lifetime
 * scope. Code resolving them within the same scope, such as one request, therefore shares an
 * instance.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.Shared;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class ServerApiModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterType<ClientStateControllerHelper>()
            .InstancePerLifetimeScope();

        builder
            .RegisterType<TagCombinationListControllerHelper>()
            .InstancePerLifetimeScope();

        builder
            .RegisterType<ScreenshotsControllerHelper>()
            .InstancePerLifetimeScope();
    }
}
