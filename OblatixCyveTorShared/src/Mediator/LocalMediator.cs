using System.Reflection;
using Autofac;

namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// Runs a request through its handler, resolved in the current lifetime scope (the request's).
/// </summary>
public class LocalMediator(ILifetimeScope lifetimeScope)
{
    private static readonly MethodInfo SendTypedMethod = typeof(LocalMediator).GetMethod(nameof(SendTypedAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;

    public Task<TResponse> SendAsync<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken)
    {
        var handlerType = typeof(IRequestHandler<,>).MakeGenericType(request.GetType(), typeof(TResponse));
        var handler = lifetimeScope.Resolve(handlerType);
        return (Task<TResponse>) handlerType.GetMethod(nameof(IRequestHandler<IRequest>.Handle))!.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [request, cancellationToken], null)!;
    }

    /// <summary>
    /// For a request whose type is known only at run time; the answer is boxed.
    /// </summary>
    public Task<object?> SendAsync(object request, CancellationToken cancellationToken)
    {
        var responseType = RequestTypeCache.GetResponseType(request.GetType())
                           ?? throw new ArgumentException($"{request.GetType()} is not a request.");
        return (Task<object?>) SendTypedMethod.MakeGenericMethod(responseType).Invoke(this, BindingFlags.DoNotWrapExceptions, null, [request, cancellationToken], null)!;
    }

    private async Task<object?> SendTypedAsync<TResponse>(object request, CancellationToken cancellationToken)
    {
        return await SendAsync((IRequest<TResponse>) request, cancellationToken).ConfigureAwait(false);
    }
}
