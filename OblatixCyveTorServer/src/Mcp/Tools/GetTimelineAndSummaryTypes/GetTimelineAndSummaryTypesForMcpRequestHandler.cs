/*
 * Answers the timeline-and-summary-types tool request. It reads the timelines in the user filter,
 * groups them by schema type name and reports, for each type, how many timelines have it and its
 * summary type. A type without a summary type gets an empty list rather than null. An empty result
 * carries a note, and errors are logged and returned as a message-only response.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelineAndSummaryTypes;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelineAndSummaryTypes;

/// <summary>
/// The types of the timelines in the user filter, with the summary type of each.
/// </summary>
public class GetTimelineAndSummaryTypesForMcpRequestHandler(
    ILogger<GetTimelineAndSummaryTypesForMcpRequestHandler> logger,
    TimelineServiceHelper timelineServiceHelper,
    IUserAccessor userAccessor)
    : IRequestHandler<GetTimelineAndSummaryTypesForMcpRequest, GetTimelineAndSummaryTypesForMcpResponse>
{
    public async Task<GetTimelineAndSummaryTypesForMcpResponse> Handle(GetTimelineAndSummaryTypesForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var timelines = await timelineServiceHelper.GetTimelinesInUserFilterAsync(request.UserFilter, userAccessor, cancellationToken).ConfigureAwait(false);
            // Grouping uses default string equality, so names differing only in case form separate
            // entries even though the ordering ignores case.
            var types = timelines.GroupBy(t => t.Schema.Type.Name)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => new TimelineTypeInfoModel(g.Key, g.Count(), SummaryTypeModelExtensions.GetSummaryType(g.Key) is { } summaryType ? [summaryType] : []))
                .ToArray();

            return new GetTimelineAndSummaryTypesForMcpResponse(types.Length == 0 ? "No timelines found." : null, types);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting timeline and summary types");
            return new GetTimelineAndSummaryTypesForMcpResponse(e.Message);
        }
    }
}
