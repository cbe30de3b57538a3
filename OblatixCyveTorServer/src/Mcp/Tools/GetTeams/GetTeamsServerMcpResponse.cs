using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// Server MCP tool response message.
/// </summary>
/// <param name="Notes">Notes about the result.</param>
/// <param name="Teams">Teams table.</param>
/// <param name="Users">Users table referenced from the teams table via memberRefs, if users were requested.</param>
public record GetTeamsServerMcpResponse(
    [Description("Result notes.")]
    string? Notes = null,
    [Description("Teams table. Columns depend on selected fields.")]
    McpTableModel? Teams = null,
    [Description("Users table referenced from the teams table via memberRefs. Emitted only when any user/* field is requested. Includes members of returned teams.")]
    McpTableModel? Users = null)
{
    /// <summary>
    /// Create a server response from the mediator response.
    /// </summary>
    public static GetTeamsServerMcpResponse CreateFromMediatorResponse(GetTeamsForMcpResponse response)
    {
        // Fields are copied one for one, so a field added to the mediator response must also be
        // added here or it never reaches the client.
        return new GetTeamsServerMcpResponse(
            Notes: response.Notes,
            Teams: response.Teams,
            Users: response.Users);
    }
}
