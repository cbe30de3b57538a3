using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Mediators;

/// <summary>
/// Runs the tools' requests in process, through the handlers of the current lifetime scope.
/// </summary>
public class LocalMcpMediator(LocalMediator localMediator) : IMcpMediator
{
    public Task<TResp> SendAsync<TResp>(IRequest<TResp> request, CancellationToken ct = default) => localMediator.SendAsync(request, ct);
}
