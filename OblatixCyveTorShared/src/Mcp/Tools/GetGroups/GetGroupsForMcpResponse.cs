/*
 * Result of the groups tool: a note, plus groups and timelines tables.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;

public record GetGroupsForMcpResponse(string? Notes = null, McpTableModel? Groups = null, McpTableModel? Timelines = null);
