using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelines;

/// <summary>
/// The timelines of the users in the filter that the current user may see.
/// </summary>
public record GetTimelinesForMcpRequest(string[] Fields, string? Filter, UserFilter UserFilter) : IRequest<GetTimelinesForMcpResponse>;
