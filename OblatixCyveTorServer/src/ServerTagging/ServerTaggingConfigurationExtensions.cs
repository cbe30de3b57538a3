/*
 * Registers the server tagging services with Autofac as single instances, exposing
 * TagTimelineReader through ITagTimelineReader. It then adds the validation registrations and
 * returns the same builder so calls can be chained.
 */
using Autofac;
using Oblatix.CyveTor.Server.ServerTagging.Validation;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tagging;

namespace Oblatix.CyveTor.Server.ServerTagging
{
    public static class ServerTaggingConfigurationExtensions
    {
        public static ContainerBuilder RegisterServerTagging(this ContainerBuilder builder)
        {
            builder.RegisterType<ServerTagTimelineService>()
                .SingleInstance();

            builder.RegisterType<ServerAutoTagTimelineService>()
                .SingleInstance();

            builder.RegisterType<TagTimelineReader>()
                .As<ITagTimelineReader>()
                .SingleInstance();

            builder.RegisterServerTaggingValidation();

            return builder;
        }
    }
}
