namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// A plug-in's starting tags (the tags put before the tags it offers), typed as one comma-separated
/// text.
/// </summary>
public static class PluginStartingTagsHelper
{
    public static string[] SplitString(string? tags) => (tags ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();

    public static string[]? SplitStringOrNull(string? tags) => SplitString(tags) is { Length: > 0 } split ? split : null;
}
