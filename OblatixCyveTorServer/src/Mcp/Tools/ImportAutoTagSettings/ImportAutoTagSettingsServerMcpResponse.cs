/*
 * Output record of the import tool. It holds only optional notes, copied from the mediator
 * response, and a null Notes stays null.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ImportAutoTagSettings;

public record ImportAutoTagSettingsServerMcpResponse(
    [property: Description("Result notes.")] string? Notes = null
)
{
    public static ImportAutoTagSettingsServerMcpResponse CreateFromMediatorResponse(ImportAutoTagSettingsForMcpResponse response)
    {
        return new ImportAutoTagSettingsServerMcpResponse(response.Notes);
    }
}
