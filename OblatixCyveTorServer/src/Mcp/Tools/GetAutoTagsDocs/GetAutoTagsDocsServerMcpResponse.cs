/*
 * Converts the docs tool's mediator response into the flat record returned to the MCP client.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    public record GetAutoTagsDocsServerMcpResponse(
        [Description("Result notes.")] string Notes = null,
        [Description("Markdown documentation describing the auto-tag settings JSON format.")] string Documentation = null)
    {
        public static GetAutoTagsDocsServerMcpResponse CreateFromMediatorResponse(
            Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs.GetAutoTagsDocsForMcpResponse response)
        {
            // Both values are copied field for field, so a null from the mediator stays null in
            // the tool output.
            return new GetAutoTagsDocsServerMcpResponse(response.Notes, response.Documentation);
        }
    }
}
