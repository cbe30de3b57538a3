/*
 * Exposes auto tag settings export as an MCP tool. When the framework invokes
 * ExportAutoTagSettings, the request converts itself into a mediator request, the injected
 * mediator sends it, and the static factory flattens the reply into the response record. The
 * attribute marks the tool non-destructive and asks for structured content, so the record's
 * described fields form the output.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using ModelContextProtocol.Server;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    [McpServerToolType]
    public class ExportAutoTagSettingsServerMcpTool
    {
        /// <summary>
        /// This is supplied through the constructor and shared by every call on this instance.
        /// </summary>
        private readonly IMcpMediator _mcpMediator;

        public ExportAutoTagSettingsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(UseStructuredContent = true, Destructive = false), Description("Returns auto tag settings for current user as a JSON-serialized string. Includes the user's auto tags, their rules, and global settings. Before any action is taken, fetch the auto tags docs to better understand the auto tag structure.")]
        public async Task<ExportAutoTagSettingsServerMcpResponse> ExportAutoTagSettings(ExportAutoTagSettingsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var medRequest = request.CreateMediatorRequest();
            // The token is passed on so that a cancelled client call reaches the handler. No catch
            // is present, so a handler exception propagates to the MCP server.
            var medResponse = await _mcpMediator.SendAsync(medRequest, cancellationToken);

            return ExportAutoTagSettingsServerMcpResponse.CreateFromMediatorResponse(medResponse);
        }
    }
}
