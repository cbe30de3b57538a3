namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The outside source a timeline's activities come from, by its key (e.g. "CyveTor/WebSource").
/// </summary>
public record TimelineSource(string Key);
