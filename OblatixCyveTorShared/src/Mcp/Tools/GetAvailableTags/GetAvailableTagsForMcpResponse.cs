/*
 * Result of the available-tags tool: a note and the tags table.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAvailableTags;

public record GetAvailableTagsForMcpResponse(string? Notes = null, McpTableModel? AvailableTags = null);
