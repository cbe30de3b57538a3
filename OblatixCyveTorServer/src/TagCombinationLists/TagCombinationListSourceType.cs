namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Where the tag combination list comes from: kept in the server (Manual) or read from a file.
/// </summary>
public enum TagCombinationListSourceType
{
    Manual,
    File
}
