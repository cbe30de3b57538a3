using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelineAndSummaryTypes;

/// <summary>
/// The types of the timelines of the users in the filter that the current user may see.
/// </summary>
public record GetTimelineAndSummaryTypesForMcpRequest(UserFilter UserFilter) : IRequest<GetTimelineAndSummaryTypesForMcpResponse>;
