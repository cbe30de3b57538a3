/*
 * Result of the timeline types tool: a note and the timeline type list.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelineAndSummaryTypes;

public record GetTimelineAndSummaryTypesForMcpResponse(string? Notes = null, TimelineTypeInfoModel[]? TimelineTypes = null);
