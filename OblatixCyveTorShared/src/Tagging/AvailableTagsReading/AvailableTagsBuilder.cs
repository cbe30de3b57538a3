using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Tags.Validation;

namespace Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;

/// <summary>
/// The recent tags of a Tag timeline: the "tagCombination" of its activities, most recently used
/// first, each once with its count and latest "notes", and only those still approved; the outside
/// ones after them.
/// </summary>
public class AvailableTagsBuilder(IActivityReportDatabase activityReportDatabase)
{
    public async Task<AvailableTags> GetAsync(string publishKey, ApprovedTagsContainer approvedTagsContainer, RecentTag[] externalRecentTags,
        CancellationToken cancellationToken)
    {
        var activities = await activityReportDatabase.GetActivityValuesAsync(publishKey, cancellationToken).ConfigureAwait(false);
        var recentTags = activities
            .Select(a => (Tags: ((string?) a["tagCombination"] ?? "").GetAllSingleTagsInSingleCasingFromTagCombination(), Notes: (string?) a["notes"]))
            .Where(a => a.Tags.Length > 0 && approvedTagsContainer.IsApproved(a.Tags))
            .GroupBy(a => string.Join(", ", a.Tags.Order(StringComparer.OrdinalIgnoreCase)), StringComparer.OrdinalIgnoreCase)
            .Select(g => RecentTag.Create(g.First().Tags, g.First().Notes, g.Count()));

        return new AvailableTags(
            approvedTagsContainer.ApprovedTags.Select(a => a.TagCombination).ToArray(),
            recentTags.Concat(externalRecentTags).ToArray(),
            TagLabels.Billable);
    }
}
