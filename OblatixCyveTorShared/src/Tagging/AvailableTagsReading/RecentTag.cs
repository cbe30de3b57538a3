namespace Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;

/// <summary>
/// A tag combination the user tagged with (Count times, last with the notes), or one an outside
/// source offers (Count 0).
/// </summary>
public record RecentTag(string[] Tags, string? Notes, int Count)
{
    public static RecentTag Create(string[] tags, string? notes, int count) => new(tags, notes, count);
}
