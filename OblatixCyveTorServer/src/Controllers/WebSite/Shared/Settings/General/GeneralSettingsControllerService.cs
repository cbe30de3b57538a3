/*
 * Builds the general settings model for a user and lists the selectable time zones. Building loads
 * the timelines visible to the current user and derives ownership and data flags from them. It
 * then collects the enabled feature names before calling the GeneralSettings constructor. Time
 * zones come from the system list, preceded by a translated system default entry.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeZones;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class GeneralSettingsControllerService
{
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly GlobalAppSettings _appSettings;

    private readonly TranslationCache _translationCache;
    private readonly Microsoft.FeatureManagement.IFeatureManager _featureManager;
    private readonly IActivityReportDatabase _activityReportDatabase;
    

    public GeneralSettingsControllerService(TimelineServiceHelper timelineServiceHelper,
        IMultitenancySettings multitenancySettings,
        GlobalAppSettings appSettings, 
        TranslationCache translationCache, 
        Microsoft.FeatureManagement.IFeatureManager featureManager, 
        IActivityReportDatabase activityReportDatabase
    )
    {
        _timelineServiceHelper = timelineServiceHelper;
        _multitenancySettings = multitenancySettings;
        _appSettings = appSettings;
        _translationCache = translationCache;
        _featureManager = featureManager;
        _activityReportDatabase = activityReportDatabase;
    }    

    public async Task<GeneralSettings> CreateGeneralSettingsAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var timelines = await _timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken);

        var serverEnvironmentId = _appSettings.GetSnapshot().GetEnvironmentEnvironmentId();

        // A timeline the user owns in another environment counts as a connected tracker; one in
        // the server's own environment counts as a tags timeline.
        var isOwnTrackerConnected = timelines.Any(t => t.EnvironmentId != serverEnvironmentId && t.OwnerId == user.UserId);
        var isOwnTagsTimeline = timelines.Any(t => t.EnvironmentId == serverEnvironmentId && t.OwnerId == user.UserId);
        
        // The activity database is queried only when neither cheaper test holds. For example, a
        // single timeline owned by someone else gives false and false, so its publish key is
        // checked for summaries; zero timelines query with an empty key array.
        var isAnyDataToShow = isOwnTrackerConnected || timelines.Length > 1 || await _activityReportDatabase
            .GetTimelineActivitySummaries(timelines.Select(t => t.PublishKey).ToArray(), cancellationToken)
            .AnyAsync(cancellationToken)
            .ConfigureAwait(false);

        return new GeneralSettings(
            _appSettings,
            isOwnTrackerConnected,
            isOwnTagsTimeline,
            isAnyDataToShow,
            user,
            await _featureManager.GetFeatureNamesAsync()
                .Where(async (n, _) => await _featureManager.IsEnabledAsync(n))
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false),
            _multitenancySettings
        );
    }

    public async Task<TimeZoneViewModel[]> GetTimeZones(CancellationToken cancellationToken)
    {
        var translation = await _translationCache
            .GetTranslationAsync(useCache: false, cancellationToken)
            .ConfigureAwait(false);

        // The system default entry comes first, and Union then drops any later entry equal to one
        // already present under the view model's equality.
        return new[] { TimeZoneViewModel.SystemDefault(translation) }
            .Union(SystemTimeZones
                .Get()
                .Select(t => new TimeZoneViewModel(t.IanaId, t.DisplayName)))
            .ToArray();
    }
}
