/*
 * Fetches a timeline's web source data for a span: loads the timeline, finds the URL in its
 * owner's user-scoped web source connections, then calls the API with it.
 */
using CyveTor.Server.Plugins.WebSource.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Timelines;

namespace CyveTor.Server.Plugins.WebSource.DataAccess;

/// <summary>
/// The data of a web source timeline: the URL of its owner's connection, asked for the span.
/// </summary>
public class DataProvider(ITimelineService timelineService, GlobalAppSettings globalAppSettings, DataAccessApi dataAccessApi)
{
    public async Task<WebSourceData?> GetWebSourceData(string timelineKey, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
        // Only the first connection whose TimelineKey matches is used; a missing timeline,
        // connection, settings or URL yields null.
        var url = timeline == null
            ? null
            : globalAppSettings.GetSnapshot(SettingsScopes.User(timeline.OwnerId), false).GetWebSourceConnections()?.FirstOrDefault(c => c.TimelineKey == timelineKey)?.Settings?.Url;

        // No request is sent without a URL; HTTP failures from GetDataAsync propagate to the
        // caller.
        return url == null ? null : await dataAccessApi.GetDataAsync(url, from, to, cancellationToken).ConfigureAwait(false);
    }
}
