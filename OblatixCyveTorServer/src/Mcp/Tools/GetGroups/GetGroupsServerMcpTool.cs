/*
 * Exposes GetGroups as an MCP server tool. It converts the incoming request, awaits
 * IMcpMediator.SendAsync, and maps the reply back into the server response. The injected mediator
 * is its only state. UseStructuredContent returns the response record as structured content.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;

[McpServerToolType]
public class GetGroupsServerMcpTool
{
	private readonly IMcpMediator _mcpMediator;

	public GetGroupsServerMcpTool(IMcpMediator mcpMediator)
	{
		_mcpMediator = mcpMediator;
	}

	[McpServerTool(UseStructuredContent = true)]
	[Description(
		"Returns list of groups or tag combinations for current user. Tag combinations can include multiple tags, separated by comma (e.g. 'tag1, tag2').")]
	public async Task<GetGroupsServerMcpResponse> GetGroups(GetGroupsServerMcpRequest request,
		CancellationToken cancellationToken = default)
	{
		var mediatorRequest = request.CreateMediatorRequest();
		// Forwards the call's token, so cancelling the tool call also reaches the mediator
		// handler.
		var mediatorResponse = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);
		return GetGroupsServerMcpResponse.CreateFromMediatorResponse(mediatorResponse);
	}
}
