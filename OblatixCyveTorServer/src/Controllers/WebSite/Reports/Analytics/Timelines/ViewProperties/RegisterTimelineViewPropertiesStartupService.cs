/*
 * At startup, reads one settings snapshot and passes it to the registry extension, which registers
 * environment view properties for four timeline types and numbered timeline view properties for
 * seven. StartAsync does all the work synchronously and reports success, while StopAsync has
 * nothing to undo. Each registration pairs a predicate over a timeline key with the properties
 * that apply when the predicate matches.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties
{
    /// <summary>
    /// Startup step that fills the timeline view-properties registry from the global app settings
    /// once, before reports use it.
    /// </summary>
    public class RegisterTimelineViewPropertiesStartupService : IStartupService
    {
        private readonly ITimelineViewPropertiesRegistry _timelineViewPropertiesRegistry;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Both dependencies are stored as given, and nothing is registered until StartAsync runs.
        /// </summary>
        public RegisterTimelineViewPropertiesStartupService(
            ITimelineViewPropertiesRegistry timelineViewPropertiesRegistry,
            GlobalAppSettings globalAppSettings
            )
        {
            _timelineViewPropertiesRegistry = timelineViewPropertiesRegistry;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// All registration finishes before the already-completed task is returned, so the
        /// cancellation token plays no part in this method.
        /// </summary>
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // A settings snapshot is taken so registration reads one consistent set of values.
            var snapshot = _globalAppSettings.GetSnapshot(null, false);
            _timelineViewPropertiesRegistry.RegisterTimelineProperties(snapshot);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        /// <summary>
        /// Registrations stay in place on stop, and the completed task only signals that stopping
        /// is done.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) 
        {
            return Task.FromResult(true);
        }
    }

    public static class TimelineViewPropertiesRegistryExtensions
    {
        /// <summary>
        /// Adds eleven predicate entries in this order: four environment entries, then seven
        /// timeline entries.
        /// </summary>
        public static void RegisterTimelineProperties(this ITimelineViewPropertiesRegistry registry, IGlobalAppSettingsSnapshot snapshot)
        {
            // Tag and AutoTag timelines are claimed only when their key carries this server's
            // environment id; Productivity and Categories match any environment.
            var environment = snapshot.GetCurrentSystemEnvironment();
            // One shared instance is passed to all four environment registrations, so all of them
            // report the same owner name, environment id and value 1.
            var environmentViewProperties = new EnvironmentViewProperties(
                "CyveTor/Server",
                new EnvironmentEditorProperties(environment.EnvironmentId, false),
                1);
            // The predicate compares the key against the environment id read from this snapshot.
            registry.RegisterEnvironmentViewProperties(
                key => key.TimelineType == ChangeLogSchemas.Tag.Type.Name &&
                       key.EnvironmentId == environment.EnvironmentId,
                environmentViewProperties);
            registry.RegisterEnvironmentViewProperties(
                key => key.TimelineType == ChangeLogSchemas.AutoTag.Type.Name &&
                       key.EnvironmentId == environment.EnvironmentId,
                environmentViewProperties);
            // Productivity and Categories are matched by fixed type strings with ordinal,
            // case-sensitive equality, so a type differing only in letter case will not match.
            registry.RegisterEnvironmentViewProperties(
                key => key.TimelineType == "CyveTor/Productivity",
                environmentViewProperties);
            registry.RegisterEnvironmentViewProperties(
                key => key.TimelineType == "CyveTor/Categories",
                environmentViewProperties);

            // register predefined timeline rows
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == ChangeLogSchemas.Tag.Type.Name,
                new TimelineViewProperties(1));
            // The numbers 1 to 7 follow the order of these calls. A Tag timeline gets 1 in any
            // environment, even though its environment entry above needs a matching environment
            // id.
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == ChangeLogSchemas.AutoTag.Type.Name,
                new TimelineViewProperties(2));
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == "CyveTor/Productivity",
                new TimelineViewProperties(3));
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == "CyveTor/Categories",
                new TimelineViewProperties(4));
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == ChangeLogSchemas.ComputerUsage.Type.Name,
                new TimelineViewProperties(5));
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == ChangeLogSchemas.Application.Type.Name,
                new TimelineViewProperties(6));
            registry.RegisterTimelineViewProperties(
                key => key.TimelineType == ChangeLogSchemas.Document.Type.Name,
                new TimelineViewProperties(7));
        }
    }
}
