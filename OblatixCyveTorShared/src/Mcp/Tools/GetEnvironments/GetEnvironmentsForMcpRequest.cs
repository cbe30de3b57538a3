using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;

/// <summary>
/// The devices of the users in the filter that the current user may see.
/// </summary>
public record GetEnvironmentsForMcpRequest(string[] Fields, string? Filter, UserFilter UserFilter) : IRequest<GetEnvironmentsForMcpResponse>;
