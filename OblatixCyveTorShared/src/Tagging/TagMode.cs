namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// How new tags meet the ones there: they replace them where they overlap, or they only fill the
/// untagged time.
/// </summary>
public enum TagMode
{
    Overwrite,
    Untagged
}
