/*
 * Turns the export tool's empty request into the shared mediator request, which is also built
 * without arguments.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    public record ExportAutoTagSettingsServerMcpRequest
    {
        public ExportAutoTagSettingsForMcpRequest CreateMediatorRequest()
        {
            return new ExportAutoTagSettingsForMcpRequest();
        }
    }
}
