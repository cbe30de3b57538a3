/*
 * Exposes group summaries as an MCP server tool. It follows the same path as GetEnvironments:
 * convert the request, send it through the mediator, and convert the reply back. The long method
 * description steers callers toward companion tools and toward filtering.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Microsoft.Extensions.AI;
using ModelContextProtocol.Server;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroupSummary;

[McpServerToolType]
public class GetGroupSummaryServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public GetGroupSummaryServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    /// <summary>
    /// Unlike GetEnvironments, this tool sets no Destructive flag, so its annotation keeps the SDK
    /// default.
    /// </summary>
    [McpServerTool(UseStructuredContent = true)]
    [Description("Returns group summary for current user - total duration for each group/tag combination, ordered by duration descending.Useful for getting top used applications, documents, web sites or tag combinations. It does not work on computer usage. Use get combined activity summary tool for computer usage. Optionally groups results into time buckets (year, month, week, day). Before using this tool it is suggested to use get timeline and summary types tool. If possible, use this tool for summaries for performance reasons. Use filters to further optimize query performance. Use other tools to get a list of timeline or group keys.")]
    public async Task<GetGroupSummaryServerMcpResponse> GetGroupSummary(
        GetGroupSummaryServerMcpRequest request,
        CancellationToken cancellationToken = default)
    {
        // All argument mapping lives in the request's CreateMediatorRequest; the tool adds no
        // logic of its own.
        var mediatorRequest = request.CreateMediatorRequest();

        // Forwarding cancellationToken lets the mediator work observe cancellation of the client
        // call.
        var response =
            await _mcpMediator.SendAsync(
                mediatorRequest, cancellationToken);

        return GetGroupSummaryServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
