/*
 * Exposes the listing of available tag combinations as a non-destructive MCP tool. Each call lets
 * the request build its own mediator request, sends it through the injected mediator, and maps the
 * reply. Ordering and the choice of user come from the mediator's handler.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using ModelContextProtocol.Server;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAvailableTags
{
    [McpServerToolType]
    public class GetAvailableTagsServerMcpTool
    {
        private readonly IMcpMediator _mcpMediator;

        public GetAvailableTagsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(UseStructuredContent = true, Destructive = false), Description("Returns list of available tags (tag combinations) for the specified user (current user if not specified), sorted with the most recently used first.")]
        public async Task<GetAvailableTagsServerMcpResponse> GetAvailableTags(GetAvailableTagsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            // The request type builds the mediator request itself, so its parameters are mapped
            // there rather than in this method.
            var medRequest = request.CreateMediatorRequest();
            var medResponse = await _mcpMediator.SendAsync(medRequest, cancellationToken);

            return GetAvailableTagsServerMcpResponse.CreateFromMediatorResponse(medResponse);
        }
    }
}
