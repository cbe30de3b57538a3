/*
 * Exposes environment listing as an MCP server tool. Each call converts the request, sends it
 * through the injected mediator, and converts the reply back.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Microsoft.Extensions.AI;
using ModelContextProtocol.Server;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetEnvironments;

[McpServerToolType]
public class GetEnvironmentsServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public GetEnvironmentsServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    /// <summary>
    /// Destructive = false marks the tool as non-modifying for clients. UseStructuredContent
    /// returns the response record as structured output.
    /// </summary>
    [McpServerTool(UseStructuredContent = true, Destructive = false)]
    [Description("Returns list of environments for current user.")]
    public async Task<GetEnvironmentsServerMcpResponse> GetEnvironments(
        GetEnvironmentsServerMcpRequest request,
        CancellationToken cancellationToken = default)
    {
        var mediatorRequest = request.CreateMediatorRequest();

        // The cancellation token is forwarded, so a cancelled call stops waiting on the mediator.
        var response =
            await _mcpMediator.SendAsync(
                mediatorRequest, cancellationToken);

        return GetEnvironmentsServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
