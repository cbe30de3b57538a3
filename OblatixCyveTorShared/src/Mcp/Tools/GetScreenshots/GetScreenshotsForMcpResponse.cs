namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;

/// <summary>
/// The screenshots table, or a note saying why there is none.
/// </summary>
public record GetScreenshotsForMcpResponse(string? Notes = null, McpTableModel? Screenshots = null);
