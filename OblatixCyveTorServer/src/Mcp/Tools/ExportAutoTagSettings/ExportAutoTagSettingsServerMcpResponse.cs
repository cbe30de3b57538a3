/*
 * Flattens the export tool's mediator response into the two strings returned to the MCP client.
 * The notes pass through unchanged, while the settings are pulled out of a collection.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using System;
using System.Linq;
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    public record ExportAutoTagSettingsServerMcpResponse(
        [Description("Result notes.")] string Notes = null,
        [Description("Auto tag settings as a JSON-serialized string. Null when the user has no auto tag timeline.")] string AutoTagSettings = null)
    {
        public static ExportAutoTagSettingsServerMcpResponse CreateFromMediatorResponse(
            Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings.ExportAutoTagSettingsForMcpResponse response)
        {
            // Single() throws unless the settings collection holds exactly one entry. A null
            // collection skips that call through ?. and leaves AutoTagSettings null.
            return new ExportAutoTagSettingsServerMcpResponse(response.Notes, response.AutoTagSettings?.Single().Settings);
        }
    }
}
