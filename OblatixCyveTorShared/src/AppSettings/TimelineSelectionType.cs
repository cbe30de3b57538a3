namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Which time the day view selects: the untagged time only, or all of it.
/// </summary>
public enum TimelineSelectionType
{
    Untagged,
    All
}
