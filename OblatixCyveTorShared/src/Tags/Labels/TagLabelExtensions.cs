namespace Oblatix.CyveTor.Shared.Tags.Labels;

public static class TagLabelExtensions
{
    /// <summary>
    /// The tags that are labels (such as Billable).
    /// </summary>
    public static string[] GetLabels(this string[] tags) => tags.Where(IsLabel).ToArray();

    /// <summary>
    /// The tags but the labels.
    /// </summary>
    public static string[] GetDisplayKeyWithoutLabels(this string[] tags) => tags.Where(t => !IsLabel(t)).ToArray();

    /// <summary>
    /// The labels as one text, joined with ", ".
    /// </summary>
    public static string GetLabelStringRepresentation(this string[] labels) => labels.GetDisplayKey();

    private static bool IsLabel(string tag) => string.Equals(tag, TagLabels.Billable, StringComparison.OrdinalIgnoreCase);
}
