namespace Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;

/// <summary>
/// What was imported, or why nothing was.
/// </summary>
public record ImportAutoTagSettingsForMcpResponse(string? Notes = null);
