/*
 * Wraps the mediator's get-groups result as the tool's structured output, copying the notes and
 * both tables unchanged.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;

public record GetGroupsServerMcpResponse(
	[Description("Result notes.")] string? Notes = null,
	[Description("Groups table. Includes timelineRef when timeline fields are requested.")]
	McpTableModel? Groups = null,
	[Description(
		"Timelines table. Contains timelines referenced by groups table. Only returned when timeline fields are requested. Fields: ref, key, type.")]
	McpTableModel? Timelines = null)
{
	/// <summary>
	/// Groups and Timelines share one type, so an argument order that does not match the
	/// constructor would still compile but would swap the tables.
	/// </summary>
	public static GetGroupsServerMcpResponse CreateFromMediatorResponse(GetGroupsForMcpResponse response)
	{
		return new GetGroupsServerMcpResponse(response.Notes, response.Groups, response.Timelines);
	}
}
