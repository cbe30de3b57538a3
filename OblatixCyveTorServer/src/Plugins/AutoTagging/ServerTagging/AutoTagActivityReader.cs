using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Plugins.AutoTagging.ServerTagging;

/// <summary>
/// The tag activities of an auto-tag timeline that overlap a time (clipped to it), the earliest
/// first; with tagCombination, only those of that combination.
/// </summary>
public class AutoTagActivityReader(IActivityReportDatabase activityReportDatabase)
{
    public async Task<AutoTagActivity[]> GetActivitiesAsync(Timeline timeline, DateTime from, DateTime to, string? tagCombination = null, CancellationToken cancellationToken = default)
    {
        var (start, end) = (DateTime.SpecifyKind(from, DateTimeKind.Utc), DateTime.SpecifyKind(to, DateTimeKind.Utc));
        return (await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, start, end, cancellationToken).ConfigureAwait(false))
            .Select(a => new AutoTagActivity((string?)a.Values["tagCombination"] ?? "", (string?)a.Values["notes"],
                a.StartTime < start ? start : a.StartTime, a.EndTime > end ? end : a.EndTime))
            .Where(a => a.Name.Length > 0 && (tagCombination == null || a.Name == tagCombination))
            .ToArray();
    }
}
