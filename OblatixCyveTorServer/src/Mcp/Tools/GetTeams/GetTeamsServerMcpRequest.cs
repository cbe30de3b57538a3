using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Server MCP tool request message.
/// </summary>
/// <param name="Fields">Fields to include in response.</param>
/// <param name="Filter">OData filter expression.</param>
public record GetTeamsServerMcpRequest(
    [Description("Fields to include. Available fields: id, name, externalSourceName, user/id, user/username, user/name, user/displayName, user/email, user/status, user/primaryTeamId. Requesting any user/* field adds a memberRefs column to the teams table containing refs that point to matching rows in the users table. user/displayName is a computed value: user/name if non-empty, else user/username without domain.")]
    string[] Fields,
    [Description("OData $filter applied to the teams table. Available fields: id, name, externalSourceName, and members/* against the team's members collection (use the any() lambda operator). Use case-insensitive filtering by default. Examples:\n- id eq 1\n- contains(tolower(name), 'sales')\n- externalSourceName eq 'ActiveDirectory'\n- members/any(m: m/email eq 'user@example.com')\n- members/any(m: contains(tolower(m/username), 'alice'))\n- members/any(m: m/status eq 'Active') (note: filter uses members/* even though field selectors use user/*)")]
    string? Filter = null)
{
    /// <summary>
    /// Convert to the mediator request.
    /// </summary>
    public GetTeamsForMcpRequest CreateMediatorRequest()
    {
        // Fields and Filter pass through unchanged; validation and filter parsing happen only in
        // the handler.
        return new GetTeamsForMcpRequest(Fields, Filter);
    }
}
