/*
 * Exposes tag-activity saving as an MCP tool. The handler converts the request, sends it through
 * the injected mediator with the call's cancellation token, and wraps the mediator's notes into a
 * structured response.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.SaveTagActivities;

[McpServerToolType]
public class SaveTagActivitiesServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public SaveTagActivitiesServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    [McpServerTool(UseStructuredContent = true)]
    [Description("Saves tag activities.")]
    public async Task<SaveTagActivitiesServerMcpResponse> SaveTagActivities(SaveTagActivitiesServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        var mediatorRequest = request.CreateMediatorRequest();
        var mediatorResult = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        return SaveTagActivitiesServerMcpResponse.CreateFromMediatorResponse(mediatorResult);
    }
}
