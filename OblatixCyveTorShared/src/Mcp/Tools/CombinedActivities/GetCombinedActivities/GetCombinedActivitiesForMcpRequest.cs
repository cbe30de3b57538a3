using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

/// <summary>
/// The activities of the user's visible timelines from FromTime to ToTime (local times) merged by
/// time; null lists do not narrow, a null user is the current user.
/// </summary>
public record GetCombinedActivitiesForMcpRequest(FieldToInclude[] Fields, string FromTime, string ToTime, SummaryTypeModel[]? SummaryTypes, string[]? TimelineKeys,
    string[]? GroupKeys, string? Filter, int? UserId, int MaxRowCount) : IRequest<GetCombinedActivitiesForMcpResponse>;
