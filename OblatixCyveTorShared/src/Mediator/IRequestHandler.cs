/*
 * Handler contracts: the first answers a request's TResponse; the second fixes TResponse to Unit.
 */
namespace Oblatix.CyveTor.Shared.Mediator;

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

public interface IRequestHandler<in TRequest> : IRequestHandler<TRequest, Unit> where TRequest : IRequest<Unit>
{
}
