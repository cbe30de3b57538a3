/*
 * Converts the available tags mediator response into the record returned to the MCP client.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAvailableTags
{
    public record GetAvailableTagsServerMcpResponse(
        [Description("Result notes.")] string Notes = null,
        [Description("Available tags table. Columns depend on selected fields.")] McpTableModel AvailableTags = null)
    {
        public static GetAvailableTagsServerMcpResponse CreateFromMediatorResponse(
            Oblatix.CyveTor.Shared.Mcp.Tools.GetAvailableTags.GetAvailableTagsForMcpResponse response)
        {
            // The table is passed through without reshaping, so its columns are whatever the
            // mediator produced for the selected fields.
            return new GetAvailableTagsServerMcpResponse(response.Notes, response.AvailableTags);
        }
    }
}
