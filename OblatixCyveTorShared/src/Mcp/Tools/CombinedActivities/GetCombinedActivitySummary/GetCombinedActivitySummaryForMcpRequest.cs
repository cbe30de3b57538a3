using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

/// <summary>
/// The total time of each combined activity (by the selected fields) on the days FromDate..ToDate
/// (both included); null lists do not narrow, a null user is the current user.
/// </summary>
public record GetCombinedActivitySummaryForMcpRequest(FieldToInclude[] Fields, DateOnly FromDate, DateOnly ToDate, SummaryTypeModel[]? SummaryTypes, string[]? TimelineKeys,
    string[]? GroupKeys, string? Filter, CombinedActivitySummaryGroupByTime? GroupByTime, TimeSpan? MinDuration, int? UserId, int MaxRowCount)
    : IRequest<GetCombinedActivitySummaryForMcpResponse>;
