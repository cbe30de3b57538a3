namespace Oblatix.CyveTor.Shared.Tags.Validation;

/// <summary>
/// A combination of the approved tag combination list, as its single tags.
/// </summary>
public class ApprovedTag
{
    private ApprovedTag(string tagCombination, string[] tags)
    {
        TagCombination = tagCombination;
        Tags = new HashSet<string>(tags, StringComparer.OrdinalIgnoreCase);
    }

    public string TagCombination { get; }

    public IReadOnlySet<string> Tags { get; }

    /// <summary>
    /// Null for a combination without a valid tag.
    /// </summary>
    public static ApprovedTag? Parse(string tagCombination)
    {
        var tags = tagCombination.GetAllSingleTagsInSingleCasingFromTagCombination();
        return tags.Length == 0 || !tags.All(TagUtil.IsValidTag) ? null : new ApprovedTag(string.Join(", ", tags), tags);
    }
}
