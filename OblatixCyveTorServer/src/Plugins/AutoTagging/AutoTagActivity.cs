namespace Oblatix.CyveTor.Server.Plugins.AutoTagging;

/// <summary>
/// An activity of an auto-tag timeline: its tag combination (Name), notes and time.
/// </summary>
public record AutoTagActivity(string Name, string? Notes, DateTimeOffset StartTime, DateTimeOffset EndTime);
