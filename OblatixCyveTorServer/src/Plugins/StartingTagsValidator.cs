using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// Checks the starting tags a plug-in's settings give: none, or tags that can stand in a tag
/// combination.
/// </summary>
public class StartingTagsValidator
{
    public bool Validate(string pluginId, string[]? tags, out string errorKey)
    {
        errorKey = "startingTags.invalid";
        return tags == null || tags.All(TagUtil.IsValidTag);
    }
}
