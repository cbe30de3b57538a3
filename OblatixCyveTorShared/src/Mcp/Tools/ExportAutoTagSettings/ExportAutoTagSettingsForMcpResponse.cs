namespace Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

/// <summary>
/// The settings of the user's auto-tag timeline (one entry), or none when the user has no
/// auto-tag timeline.
/// </summary>
public record ExportAutoTagSettingsForMcpResponse(string? Notes = null, AutoTagSettingsForMcp[]? AutoTagSettings = null);

public record AutoTagSettingsForMcp(string Settings);
