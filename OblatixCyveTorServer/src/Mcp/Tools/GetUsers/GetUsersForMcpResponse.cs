/*
 * Result of the users query: either a table of users on success or only an error message in Notes.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public record GetUsersForMcpResponse(string? Notes = null, McpTableModel? Users = null)
{
    public static GetUsersForMcpResponse Success(McpTableModel users) => new(Users: users);

    public static GetUsersForMcpResponse Error(string message) => new(message);
}
