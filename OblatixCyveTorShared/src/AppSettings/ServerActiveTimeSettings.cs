/*
 * The server's active-time setting: its source, how tags are selected, and the tag list, which may
 * be null.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public record ServerActiveTimeSettings
{
    public ServerActiveTimeSettings(ActiveTimeSource source, ActiveTagsType tagsType, string[]? tags)
    {
        Source = source;
        TagsType = tagsType;
        Tags = tags;
    }

    public ActiveTimeSource Source { get; }

    public ActiveTagsType TagsType { get; }

    public string[]? Tags { get; }
}
