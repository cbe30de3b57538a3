using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Mediators;

/// <summary>
/// Sends the requests of the MCP tools to their handlers.
/// </summary>
public interface IMcpMediator
{
    Task<TResp> SendAsync<TResp>(IRequest<TResp> request, CancellationToken ct = default);
}
