/*
 * Exposes the auto tag format documentation as a read-only MCP tool. Each call converts the empty
 * request into a mediator request, sends it through the injected mediator with the caller's
 * cancellation token, and maps the reply into the response record. Its description tells clients
 * to call it before building settings JSON for import.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using ModelContextProtocol.Server;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    [McpServerToolType]
    public class GetAutoTagsDocsServerMcpTool
    {
        private readonly IMcpMediator _mcpMediator;

        public GetAutoTagsDocsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(UseStructuredContent = true, Destructive = false), Description("Returns markdown documentation describing the auto-tag settings JSON format. Call this before constructing auto-tag settings JSON for the import auto tag settings tool.")]
        public async Task<GetAutoTagsDocsServerMcpResponse> GetAutoTagsDocs(GetAutoTagsDocsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var medRequest = request.CreateMediatorRequest();
            // A cancelled token can end the wait here, and any handler exception propagates out of
            // the tool.
            var medResponse = await _mcpMediator.SendAsync(medRequest, cancellationToken);

            return GetAutoTagsDocsServerMcpResponse.CreateFromMediatorResponse(medResponse);
        }
    }
}
