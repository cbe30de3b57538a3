using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;

/// <summary>
/// Settings JSON for the auto-tag timeline TimelineKey, without it the user's own (created when
/// missing).
/// </summary>
public record ImportAutoTagSettingsForMcpRequest(string AutoTagSettings, string? TimelineKey) : IRequest<ImportAutoTagSettingsForMcpResponse>;
