namespace Oblatix.CyveTor.Shared.Tags.Validation;

/// <summary>
/// The tag validator of a user's approved tag combination list: tags are approved when one
/// combination holds them all. An empty list approves every tag.
/// </summary>
public class ApprovedTagsContainer
{
    private ApprovedTagsContainer(ApprovedTag[] approvedTags)
    {
        ApprovedTags = approvedTags;
    }

    public ApprovedTag[] ApprovedTags { get; }

    public static ApprovedTagsContainer Build(ApprovedTag[] approvedTags) => new(approvedTags);

    public bool IsApproved(IEnumerable<string> tags)
    {
        return ApprovedTags.Length == 0 || ApprovedTags.Any(a => tags.All(a.Tags.Contains));
    }
}
