using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

/// <summary>
/// MCP tool response message.
/// </summary>
/// <param name="Notes">Notes about the result (e.g., error messages).</param>
/// <param name="Teams">Teams table.</param>
/// <param name="Users">Users table referenced from teams via member refs, if users were requested.</param>
public record GetTeamsForMcpResponse(
    string? Notes = null,
    McpTableModel? Teams = null,
    McpTableModel? Users = null)
{
    /// <summary>
    /// Create a successful response.
    /// </summary>
    public static GetTeamsForMcpResponse Success(McpTableModel teams, McpTableModel? users)
    {
        // A success response leaves Notes null; callers can tell success from error by whether
        // Teams is set.
        return new GetTeamsForMcpResponse(Teams: teams, Users: users);
    }

    /// <summary>
    /// Create an error response.
    /// </summary>
    public static GetTeamsForMcpResponse Error(string message)
    {
        // An error response carries only the message, with both tables null.
        return new GetTeamsForMcpResponse(Notes: message);
    }
}
