/*
 * Registers the shared library's types in an Autofac container. Each RegisterType line is one
 * component, so all the services listed on that line resolve to the same object. Every component
 * here is a single instance for the whole container except TimelinesHandlerService, which is made
 * once per lifetime scope. Register these before anything that depends on them is resolved.
 */
using Autofac;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Searching;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Shared;

public static class SharedDesktopConfigurationExtensions
{
    /// <summary>
    /// The stores and services of the shared library, one instance each.
    /// </summary>
    public static ContainerBuilder RegisterShared(this ContainerBuilder builder)
    {
        // One component with three services: UserDatabase, IUserDatabase and IDocumentDatabase all
        // resolve to the same single object.
        builder.RegisterType<UserDatabase>().AsSelf().As<IUserDatabase>().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<UserCache>().SingleInstance();
        builder.RegisterType<TeamDatabase>().SingleInstance();
        builder.RegisterType<TeamMembersChecker>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        // TenantAccessor answers both ITenantAccessor and ITenantScopeFactory from one instance.
        builder.RegisterType<TenantAccessor>().As<ITenantAccessor>().As<ITenantScopeFactory>().SingleInstance();

        // This is the second IDocumentDatabase in this method. Of the two, TimelineService is
        // registered last, so resolving a single IDocumentDatabase gives it, while
        // IEnumerable<IDocumentDatabase> gives both.
        builder.RegisterType<TimelineService>().As<ITimelineService>().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<TimelineEnvironmentDatabase>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterType<TimelineServiceHelper>().SingleInstance();
        builder.RegisterType<TimelineHandlerHelper>().SingleInstance();
        builder.RegisterType<TimelinesHandlerHelper>().SingleInstance();
        builder.RegisterType<TagEditingUserHelper>().SingleInstance();
        builder.RegisterType<AvailableTagsBuilder>().SingleInstance();
        builder.RegisterType<ReportService>().SingleInstance();
        builder.RegisterType<CommonReportingQueries>().SingleInstance();
        builder.RegisterType<TimelinesViewHelper>().SingleInstance();
        builder.RegisterType<TimelineViewPropertiesRegistry>().As<ITimelineViewPropertiesRegistry>().SingleInstance();
        builder.RegisterType<ApplicationGroupsReader>().SingleInstance();
        builder.RegisterType<ProductivityAssignmentsReader>().SingleInstance();
        builder.RegisterType<DocumentDatabaseWithCachingFactory>().SingleInstance();
        // The only per-lifetime-scope component here: each scope gets its own
        // TimelinesHandlerService, shared within that scope.
        builder.RegisterType<TimelinesHandlerService>().InstancePerLifetimeScope();
        // As a singleton, TagService has its constructor dependencies resolved once and keeps them
        // for the container's life.
        builder.RegisterType<TagService>().SingleInstance();
        builder.RegisterType<ActivityService>().SingleInstance();
        // Registered only as IActivityReader, not as itself, so resolving ReportActivityReader by
        // its own type fails.
        builder.RegisterType<ReportActivityReader>().As<IActivityReader>().SingleInstance();
        builder.RegisterType<TagColorDatabase>().SingleInstance();
        builder.RegisterType<ActivitySearcher>().SingleInstance();
        builder.RegisterType<ScreenshotStorageService>().SingleInstance();
        builder.RegisterType<ScreenshotCaptureFileService>().SingleInstance();

        // The same builder is returned so that further registrations can be chained.
        return builder;
    }
}
