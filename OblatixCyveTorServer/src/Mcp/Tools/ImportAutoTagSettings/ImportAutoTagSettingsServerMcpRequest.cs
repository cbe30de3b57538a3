/*
 * Input record of the import-auto-tag-settings tool. The Description attributes describe each
 * field in the tool's input schema, and CreateMediatorRequest copies both values unchanged into
 * the shared mediator request.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ImportAutoTagSettings;

public record ImportAutoTagSettingsServerMcpRequest(
    [property: Description("Auto tag settings as a json string, in the format returned by the export auto tag settings tool.")] string AutoTagSettings,
    [property: Description("Optional timeline key to import the auto tag settings into. The server has at most one auto-tag timeline per user, so this can normally be omitted.")] string? TimelineKey = null
)
{
    /// <summary>
    /// An omitted TimelineKey is passed on as null.
    /// </summary>
    public ImportAutoTagSettingsForMcpRequest CreateMediatorRequest()
    {
        return new ImportAutoTagSettingsForMcpRequest(AutoTagSettings, TimelineKey);
    }
}
