/*
 * Result of the timelines tool: a note, plus timelines, environments and users tables.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelines;

public record GetTimelinesForMcpResponse(string? Notes = null, McpTableModel? Timelines = null, McpTableModel? Environments = null, McpTableModel? Users = null);
