using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// MCP tool request message.
/// </summary>
/// <param name="Fields">Fields to include in response.</param>
/// <param name="Filter">
/// OData filter applied to the teams table.
/// Available fields: id, name, externalSourceName, and members/* against the team's members collection (use the any() lambda operator).
/// Use case-insensitive filtering by default.
/// Examples:
/// - id eq 1
/// - contains(tolower(name), 'sales')
/// - externalSourceName eq 'ActiveDirectory'
/// - members/any(m: m/email eq 'user@example.com')
/// - members/any(m: contains(tolower(m/username), 'alice'))
/// - members/any(m: m/status eq 'Active') (note: filter uses members/* even though field selectors use user/*).
/// </param>
public record GetTeamsForMcpRequest(string[] Fields, string? Filter = null) : IRequest<GetTeamsForMcpResponse>;
