using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Tags.Labels;

namespace Oblatix.CyveTor.Shared.Tags;

/// <summary>
/// A tag combination is its tags separated by commas ("Project A, Design").
/// </summary>
public static class TagUtil
{
    private static readonly char[] ForbiddenCharacters = [',', '\r', '\n', '\t'];

    /// <summary>
    /// A tag is not empty and has no separator or line break in it.
    /// </summary>
    public static bool IsValidTag(string tag) => !string.IsNullOrWhiteSpace(tag) && tag.IndexOfAny(ForbiddenCharacters) < 0;

    /// <summary>
    /// The tags of a combination, trimmed, each once whatever its casing (the first casing wins).
    /// </summary>
    public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(string tagCombination)
    {
        return tagCombination.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// The combination as it is shown: its tags trimmed, each once, joined with ", ".
    /// </summary>
    public static string GetTagCombinationDisplayKeyFromName(this string name) => string.Join(", ", GetAllSingleTagsInSingleCasingFromTagCombination(name));

    /// <summary>
    /// The tags as one combination, joined with ", ".
    /// </summary>
    public static string GetDisplayKey(this string[] tags) => string.Join(", ", tags);

    /// <summary>
    /// The name of a tag combination's groups: its tags but the labels (such as Billable).
    /// </summary>
    public static string GetTagName(this ReportGroup[] groups) => string.Join(", ", groups.Select(g => g.Key).Where(k => !string.Equals(k, TagLabels.Billable, StringComparison.OrdinalIgnoreCase)));

    public static bool IsTagBillable(this ReportGroup[] groups) => groups.Any(g => string.Equals(g.Key, TagLabels.Billable, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The colour (hex digits) of a tag combination: the list's own, else that of its first group
    /// that has one and does not skip it, else grey.
    /// </summary>
    public static string GetColor<T>(string? listColor, T[] groups, Func<T, string?> color, Func<T, bool> skipColor) =>
        (listColor ?? groups.Where(g => !skipColor(g)).Select(color).FirstOrDefault(c => c != null) ?? "9E9E9E").TrimStart('#');

    /// <summary>
    /// A list as text: a tag combination a line; a line "[user1, user2]" starts the combinations
    /// of those users. User names (none for everyone) to their combinations.
    /// </summary>
    public static Dictionary<string[], string[]> ParseTagCombinationLists(this string text)
    {
        var groups = new List<(string[] Users, List<string> TagCombinations)> { ([], []) };
        foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                groups.Add((line[1..^1].Split(',').Select(u => u.Trim()).Where(u => u.Length > 0).ToArray(), []));
            }
            else
            {
                groups[^1].TagCombinations.Add(line);
            }
        }

        return groups.ToDictionary(g => g.Users, g => g.TagCombinations.ToArray());
    }
}
