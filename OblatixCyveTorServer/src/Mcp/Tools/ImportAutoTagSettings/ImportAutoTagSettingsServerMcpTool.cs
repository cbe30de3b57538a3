/*
 * Exposes auto-tag-settings import as an MCP tool. The handler turns the tool request into a
 * mediator request, sends it through IMcpMediator, and maps the result back into the tool's
 * response record. UseStructuredContent returns that record as structured output.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.ImportAutoTagSettings;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ImportAutoTagSettings;

[McpServerToolType]
public class ImportAutoTagSettingsServerMcpTool
{
    /// <summary>
    /// Resolved from the container; in this server it is registered as LocalMcpMediator per
    /// lifetime scope.
    /// </summary>
    private readonly IMcpMediator _mcpMediator;

    public ImportAutoTagSettingsServerMcpTool(IMcpMediator mcpMediator)
    {
        _mcpMediator = mcpMediator;
    }

    [McpServerTool(UseStructuredContent = true)]
    [Description("Imports auto tag settings for current user from a json string and saves them. Replaces existing auto tags, their rules, and global settings. The json format must match the one returned by the export auto tag settings tool. Before any action is taken, fetch the auto tags docs to better understand the auto tag structure.")]
    public async Task<ImportAutoTagSettingsServerMcpResponse> ImportAutoTagSettings(ImportAutoTagSettingsServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        var mediatorRequest = request.CreateMediatorRequest();
        // The call's cancellation token is passed on, so a cancelled tool call reaches the
        // mediator.
        var mediatorResult = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        return ImportAutoTagSettingsServerMcpResponse.CreateFromMediatorResponse(mediatorResult);
    }
}
