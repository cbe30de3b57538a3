using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;

/// <summary>
/// The groups (tag combinations of tag timelines, activity names of the others) of the timelines
/// of the users in the filter that the current user may see; null lists do not narrow.
/// </summary>
public record GetGroupsForMcpRequest(string[] Fields, SummaryTypeModel[]? SummaryTypes, string[]? TimelineKeys, string[]? GroupKeys, string? Filter, UserFilter UserFilter,
    int MaxRowCount) : IRequest<GetGroupsForMcpResponse>;
