using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The applications of all Application timelines (an activity's value "name"), each with the
/// time of its activities, the longest first.
/// </summary>
public class ApplicationGroupsReader(ITimelineService timelineService, IActivityReportDatabase activityReportDatabase)
{
    public async Task<TopGroup[]> GetAsync(string? filter, CancellationToken cancellationToken)
    {
        var seconds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        foreach (var timeline in (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                 .Where(t => t.Schema?.Type.Name == ChangeLogSchemas.Application.Type.Name))
        {
            foreach (var values in await activityReportDatabase.GetActivityValuesAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false))
            {
                if ((string?)values["name"] is { Length: > 0 } name && (filter == null || name.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                {
                    seconds[name] = seconds.GetValueOrDefault(name) + (long)((DateTime)values["end"]! - (DateTime)values["start"]!).TotalSeconds;
                }
            }
        }

        return seconds.OrderByDescending(s => s.Value)
            .Select(s => new TopGroup(ReportGroupType.Application, s.Key, s.Key, GetColor(s.Key), false, new TimeSpanSeconds(s.Value)))
            .ToArray();
    }

    /// <summary>
    /// A colour of its own for a name, the same whatever its casing.
    /// </summary>
    public static string GetColor(string name) => "#" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name.ToLowerInvariant())), 0, 3);
}
