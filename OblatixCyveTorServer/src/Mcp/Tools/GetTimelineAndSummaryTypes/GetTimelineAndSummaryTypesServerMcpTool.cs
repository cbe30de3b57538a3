using System.ComponentModel;
using ModelContextProtocol.Server;
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelineAndSummaryTypes;

/// <summary>
/// Server-side MCP tool for getting timeline and summary types.
/// Delegates to the mediator for business logic execution.
/// </summary>
[McpServerToolType]
public class GetTimelineAndSummaryTypesServerMcpTool(IMcpMediator mcpMediator)
{
    /// <summary>
    /// Returns timeline types and summary types available to the current user.
    /// Use this tool first to see what kind of data is available and which fields should be queried by default for most informative results.
    /// </summary>
    /// <param name="request">The MCP tool request message.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The timeline types and summary types for the authenticated user.</returns>
    [McpServerTool(UseStructuredContent = true)]
    [Description("Returns timeline types and summary types available to the current user. Use this tool first to see what kind of data is available and which fields should be queried by default for most informative results.")]
    public async Task<GetTimelineAndSummaryTypesServerMcpResponse> GetTimelineAndSummaryTypes(GetTimelineAndSummaryTypesServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        // The tool holds no logic of its own; it maps the MCP request to a mediator request and
        // maps the reply back, so behaviour changes belong in the handler.
        var mediatorRequest = request.CreateMediatorRequest();
        var mediatorResponse = await mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        // The MCP response is built only from the mediator response, so anything the handler does
        // not return cannot reach the client.
        return GetTimelineAndSummaryTypesServerMcpResponse.CreateFromMediatorResponse(mediatorResponse);
    }
}
