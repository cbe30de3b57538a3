namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

/// <summary>
/// The markdown documentation of the auto-tag settings JSON, or a note saying why there is none.
/// </summary>
public record GetAutoTagsDocsForMcpResponse(string? Notes = null, string? Documentation = null);
