using System.ComponentModel;
using ModelContextProtocol.Server;
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Server-side MCP tool for retrieving teams.
/// </summary>
[McpServerToolType]
public class GetTeamsServerMcpTool(IMcpMediator mcpMediator)
{
    /// <summary>
    /// Returns the list of teams visible to the current user.
    /// </summary>
    /// <param name="request">The MCP tool request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The teams for the current user.</returns>
    [McpServerTool(UseStructuredContent = true, Destructive = false)]
    [Description("Returns the list of teams visible to the current user.")]
    public async Task<GetTeamsServerMcpResponse> GetTeams(GetTeamsServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        // The request is turned into the mediator request unchanged; field checks, team visibility
        // and filtering are all done by the handler.
        var mediatorRequest = request.CreateMediatorRequest();
        var mediatorResponse = await mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        // Handler errors arrive as Notes with null tables, not as exceptions, so this call returns
        // normally for bad fields or filters.
        return GetTeamsServerMcpResponse.CreateFromMediatorResponse(mediatorResponse);
    }
}
