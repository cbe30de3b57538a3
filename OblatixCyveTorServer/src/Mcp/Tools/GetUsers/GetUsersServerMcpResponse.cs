/*
 * Output schema of the MCP users tool; it copies Notes and Users from the mediator response
 * one-to-one, so an error shows as Notes with no table.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public record GetUsersServerMcpResponse(
    [Description("Result notes.")]
        string? Notes = null,
    [Description("Users table. Columns depend on selected fields.")]
        McpTableModel? Users = null
)
{
    public static GetUsersServerMcpResponse CreateFromMediatorResponse(
        GetUsersForMcpResponse response
    ) => new(response.Notes, response.Users);
}
