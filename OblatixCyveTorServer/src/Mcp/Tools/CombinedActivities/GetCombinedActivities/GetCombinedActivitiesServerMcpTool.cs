/*
 * Exposes the combined-activities query as an MCP server tool and forwards each call to the shared
 * mediator. A call converts the incoming request record into a mediator request, awaits the
 * mediator's response, and converts that into the server response record. The class adds no logic
 * beyond this translation. Its only state is the mediator, which it receives through the
 * constructor.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using ModelContextProtocol.Server;
namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

[McpServerToolType]
public class GetCombinedActivitiesServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;

    public GetCombinedActivitiesServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    /// <summary>
    /// Returns activities according to specified filter and parameters.
    /// </summary>
    [McpServerTool(UseStructuredContent = true)]
    [Description("""
Returns combined activities from multiple timelines for the specified time range. Useful for getting activity details.Before using this tool it is suggested to use get timeline and summary types tool. Activities are merged by time intervals to show overlapping activities. A lot of data can be returned. Use this method only when activity details are needed. Use filtering and fields to limit the amount of returned data.
## Data Model
Results are combined activities where multiple activities overlap. Each combined activity has a time range (startTime, endTime) and an activityRefs array containing one activity from each active timeline during that time. Activities from different timeline types have different available fields - check get timeline and summary types tool for available fields. When screenshot fields are requested, combined activities also include a screenshotRefs array with screenshots taken during that time block.
""")]
    public async Task<GetCombinedActivitiesServerMcpResponse> GetCombinedActivities(GetCombinedActivitiesServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        GetCombinedActivitiesForMcpRequest mediatorRequest = request.CreateMediatorRequest();
        // The caller's cancellation token is passed on so cancellation reaches the mediator. The
        // response type is named explicitly because SendAsync is generic on it and takes the
        // request without a typed link to its result.
        GetCombinedActivitiesForMcpResponse mediatorResponse = await _mcpMediator.SendAsync<GetCombinedActivitiesForMcpResponse>(mediatorRequest, cancellationToken);
        return GetCombinedActivitiesServerMcpResponse.CreateFromMediatorResponse(mediatorResponse);
    }
}
