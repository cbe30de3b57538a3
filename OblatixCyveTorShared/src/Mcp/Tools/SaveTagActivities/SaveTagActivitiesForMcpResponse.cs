/*
 * Result text of a tag save: a success summary or the error message.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

public record SaveTagActivitiesForMcpResponse(string? Notes = null);
