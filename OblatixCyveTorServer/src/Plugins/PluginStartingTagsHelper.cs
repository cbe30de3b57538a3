using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// A plug-in's starting tags (the tags put before the tags it offers), typed as one comma-separated
/// text.
/// </summary>
public static class PluginStartingTagsHelper
{
    public static string[] SplitString(string? tags) => TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tags ?? "");

    public static string[]? SplitStringOrNull(string? tags) => SplitString(tags) is { Length: > 0 } split ? split : null;
}
