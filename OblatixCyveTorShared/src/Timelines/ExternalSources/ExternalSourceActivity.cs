namespace Oblatix.CyveTor.Shared.Timelines.ExternalSources;

/// <summary>
/// An activity of an outside source, in clock times of the server's time zone.
/// </summary>
public record ExternalSourceActivity(string Id, ExternalSourceGroup Group, string Name, string? Notes, DateTime From, DateTime To);
