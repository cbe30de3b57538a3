/*
 * Pairs a source type with a file path, which only File sets; Manual is one shared instance with
 * no path.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public record TagCombinationListSourceSettings(TagCombinationListSourceType SourceType, string? SourceFilePath)
{
    public static readonly TagCombinationListSourceSettings Manual = new(TagCombinationListSourceType.Manual, null);

    public static TagCombinationListSourceSettings File(string path) => new(TagCombinationListSourceType.File, path);
}
