/*
 * Wraps the mediator's environment result as the MCP tool output: notes, an environments table,
 * and a users table that the descriptions link to environment rows through ownerRef.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetEnvironments;

public record GetEnvironmentsServerMcpResponse(
    [property: Description("Result notes.")]
    string? Notes = null,
    [property: Description("Environments table. Columns depend on selected fields.")]
    McpTableModel? Environments = null,
    [property: Description("Users table referenced from the environments table via ownerRef. Emitted only when any user/* field is requested. Includes owners of returned environments. Environments without an owner have ownerRef = null; use the getTimelines tool joined on environment/id to discover users active on those environments.")]
    McpTableModel? Users = null)
{
    /// <summary>
    /// Copies the three values one-to-one from the mediator response, so any new response member
    /// must be added here too.
    /// </summary>
    public static GetEnvironmentsServerMcpResponse CreateFromMediatorResponse(
        GetEnvironmentsForMcpResponse response)
    {
        return new GetEnvironmentsServerMcpResponse(response.Notes, response.Environments, response.Users);
    }
}
