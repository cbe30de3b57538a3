namespace Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

/// <summary>
/// How saved tags meet the tags there: Overwrite replaces them where they overlap, Untagged fills
/// only the untagged time.
/// </summary>
public enum TagModeModel
{
    Overwrite,
    Untagged
}
