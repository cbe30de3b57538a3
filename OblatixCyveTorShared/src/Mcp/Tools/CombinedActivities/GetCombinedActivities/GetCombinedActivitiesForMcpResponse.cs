/*
 * Result of the combined-activities tool: a note, the combined activities table, and activities,
 * timelines, groups, screenshots and environments tables; each part may be null.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesForMcpResponse(string? Notes = null, McpTableModel? CombinedActivities = null, McpTableModel? Activities = null, McpTableModel? Timelines = null,
    McpTableModel? Groups = null, McpTableModel? Screenshots = null, McpTableModel? Environments = null);
