/*
 * Registers the approved tags service per lifetime scope and its two caches as single instances,
 * so cached entries are shared across scopes while the service is created per scope.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation
{
    public static class ServerTaggingValidationConfigurationExtensions
    {
        public static ContainerBuilder RegisterServerTaggingValidation(this ContainerBuilder builder)
        {
            builder.RegisterType<ApprovedTagsService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ApprovedTagsContainerCache>()
                .SingleInstance();

            builder.RegisterType<ApprovedTagsCache>()
                .SingleInstance();

            return builder;
        }
    }
}
