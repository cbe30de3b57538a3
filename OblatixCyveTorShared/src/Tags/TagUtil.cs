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
    public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(this string tagCombination)
    {
        return tagCombination.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }
}
