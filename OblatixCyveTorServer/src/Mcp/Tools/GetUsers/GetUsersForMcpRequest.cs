/*
 * Mediator request carrying the requested column names, an optional OData filter and an optional
 * user filter.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public record GetUsersForMcpRequest(
    string[] Fields,
    string? Filter = null,
    UserFilter? UserFilter = null
) : IRequest<GetUsersForMcpResponse>;
