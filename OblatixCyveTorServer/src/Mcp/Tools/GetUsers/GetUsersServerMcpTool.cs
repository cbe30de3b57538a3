/*
 * Exposes the users query as a non-destructive MCP tool with structured output: it converts the
 * tool request, sends it through the MCP mediator and maps the reply back.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

[McpServerToolType]
public class GetUsersServerMcpTool(IMcpMediator mcpMediator)
{
    [McpServerTool(UseStructuredContent = true, Destructive = false)]
    [
        Description(
            "Returns the list of users visible to the current user."
        )
    ]
    public async Task<GetUsersServerMcpResponse> GetUsers(
        GetUsersServerMcpRequest request,
        CancellationToken cancellationToken = default
    )
    {
        var mediatorRequest = request.CreateMediatorRequest();
        // Errors caught in the handler arrive here as a response with Notes set and no table.
        var response = await mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        return GetUsersServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
