using Oblatix.CyveTor.Shared.Tags.Labels;

namespace Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;

/// <summary>
/// What the tagging dialog offers: the approved tag combinations of the server, the recent and
/// outside tags, and the billable label.
/// </summary>
public record AvailableTags(string[] ServerTags, RecentTag[] Tags, string BillableLabel)
{
    public static readonly AvailableTags Empty = new([], [], TagLabels.Billable);
}
