/*
 * Turns web-source data for one timeline into timeline activities limited to a requested
 * local-time window. Groups from the source are keyed by their id. A fresh group named after the
 * timeline takes any activity that has no group id. Activities are filtered, clipped to the window
 * and materialized before the method returns.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ExternalSources;

namespace CyveTor.Server.Plugins.WebSource.DataAccess;

public class ActivityReader(DataProvider dataProvider) : IExternalSourceActivityReader
{
    private static readonly string DefaultColor = Oblatix.CyveTor.Shared.Helpers.ColorHelper.ToRgbString(Oblatix.CyveTor.Shared.Helpers.ColorHelper.RgbValuesToColor(0, 0, 0));

    public async Task<ExternalSourceActivity[]> GetActivitiesAsync(Timeline timeline, DateTime fromLocalTime, DateTime toLocalTime,
        CancellationToken cancellationToken)
    {
        // Stays empty when the source sends no groups, so it then holds only the custom group.
        var groups = new Dictionary<string, ExternalSourceGroup>();
        var webSourceData = await dataProvider.GetWebSourceData(timeline.TimelineKey, fromLocalTime, toLocalTime, cancellationToken).ConfigureAwait(false);
        if (webSourceData == null)
        {
            // No source data gives an empty array, not null.
            return [];
        }

        if (webSourceData.Groups != null)
        {
            // ToDictionary throws if two source groups share an id.
            groups = webSourceData.Groups.Select(group => new ExternalSourceGroup(group.GroupId.ToString(), group.Name, group.Color ?? DefaultColor)).ToDictionary(x => x.GroupId);
        }

        // A new id on every call means this group's id is never stable between calls.
        var customGroup = new ExternalSourceGroup(Guid.NewGuid().ToString(), timeline.Name.MustNotBeNull("timeline.Name"), DefaultColor);
        groups.Add(customGroup.GroupId, customGroup);

        IEnumerable<ExternalSourceActivity> CreateActivities()
        {
            foreach (var webSourceActivity in webSourceData.Activities)
            {
                // Offsets must match because the comparisons below use clock time without the
                // offset. Zero-length or reversed spans are dropped.
                if (webSourceActivity.StartTime.Offset != webSourceActivity.EndTime.Offset || webSourceActivity.StartTime >= webSourceActivity.EndTime)
                {
                    continue;
                }

                var from = webSourceActivity.StartTime.DateTime;
                var to = webSourceActivity.EndTime.DateTime;

                // Keeps spans that overlap the window. With window 09:00–17:00 an activity
                // 08:00–10:00 passes and is clipped to 09:00–10:00 below.
                if (from >= toLocalTime || to <= fromLocalTime)
                {
                    continue;
                }

                // The indexer throws KeyNotFoundException when an activity names a group id
                // missing from the source groups.
                yield return new ExternalSourceActivity(Guid.NewGuid().ToString(), webSourceActivity.GroupId != null ? groups[webSourceActivity.GroupId] : customGroup,
                    webSourceActivity.Name ?? timeline.Name, null, fromLocalTime > from ? fromLocalTime : from, toLocalTime < to ? toLocalTime : to);
            }
        }

        // ToArray runs the lazy iterator now, inside this call.
        return CreateActivities().ToArray();
    }
}
