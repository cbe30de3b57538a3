using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;

/// <summary>
/// The time of each group of the summary type on the days From..To (both included), of the
/// timelines of the users in the filter that the current user may see; null lists do not narrow.
/// </summary>
public record GetGroupSummaryForMcpRequest(string[] Fields, DateOnly From, DateOnly To, SummaryTypeModel SummaryType, string[]? TimelineKeys, string[]? GroupKeys,
    GroupByTimeModel? GroupByTime, TimeSpan? MinTotalDuration, UserFilter UserFilter, int MaxRowCount) : IRequest<GetGroupSummaryForMcpResponse>;
