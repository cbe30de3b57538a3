/*
 * Request with no arguments for the current user's auto-tag settings export.
 */
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

public record ExportAutoTagSettingsForMcpRequest : IRequest<ExportAutoTagSettingsForMcpResponse>;
