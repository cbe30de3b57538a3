/*
 * Lets a tag combination string be split into its distinct, trimmed tags by calling the method on
 * the string itself.
 */
namespace Oblatix.CyveTor.Shared.Tags;

public static class TagCombinationExtensions
{
    /// <summary>
    /// TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination, called on the combination.
    /// </summary>
    public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(this string tagCombination) =>
        TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tagCombination);
}
