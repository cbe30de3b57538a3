/*
 * Exposes the combined activity summary as an MCP server tool that forwards each call to the
 * mediator. A call arrives as the server-side request record and is converted to the shared
 * mediator request. It is then sent through IMcpMediator, and the mediator's response is mapped
 * back to the server-side response record. The tool keeps no state apart from the injected
 * mediator.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;
using JetBrains.Annotations;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

/// <summary>
/// Marks the class so the MCP server library can discover its tool methods.
/// </summary>
[McpServerToolType]
public class GetCombinedActivitySummaryServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public GetCombinedActivitySummaryServerMcpTool([NotNull] IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    /// <summary>
    /// UseStructuredContent makes the tool return the response record as structured content. The
    /// description below is the usage guidance shown to clients.
    /// </summary>
    [McpServerTool(UseStructuredContent = true)]
    [Description(
        "Returns combined activity summary for current user - total duration for combined activity, " +
        "ordered by duration descending. Totals are based on selected fields (e.g. activity/name to get total " +
        "times by activity name). If multiple activities have the same selected field values, they are " +
        "counted multiple times. Useful for getting combined summary of multiple timelines. " +
        "You can, for instance, get total time used for an application while certain tag was used. " +
        "Optionally groups results into time buckets (year, month, week, day, hour). " +
        "Before using this tool it is suggested to use get timeline and summary types tool. If advanced queries are not required, " +
        "use get group summary tool for performance reasons. Use filters to further optimize query performance. " +
        "Use other tools to get a list of timeline or group keys.")]
    public async Task<GetCombinedActivitySummaryServerMcpResponse> GetCombinedActivitySummary(
        GetCombinedActivitySummaryServerMcpRequest request,
        CancellationToken cancellationToken = default)
    {
        GetCombinedActivitySummaryForMcpRequest mediatorRequest = request.CreateMediatorRequest();
        // The cancellation token is passed through, so a cancelled MCP call can also end the
        // mediator's work.
        GetCombinedActivitySummaryForMcpResponse response = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        return GetCombinedActivitySummaryServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
