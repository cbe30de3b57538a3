namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// A request whose handler answers a TResponse.
/// </summary>
public interface IRequest<TResponse>
{
}

/// <summary>
/// A request whose handler answers nothing (Unit).
/// </summary>
public interface IRequest : IRequest<Unit>
{
}
