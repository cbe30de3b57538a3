/*
 * Sets the client context for a flow until the returned scope is disposed.
 */
namespace Oblatix.CyveTor.Shared.Client;

public interface IClientContextScopeFactory
{
    IDisposable Create(ClientContext context);
}
