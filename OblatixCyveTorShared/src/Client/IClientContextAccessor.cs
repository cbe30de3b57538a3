/*
 * Read side of the client context: the current request's client clock.
 */
namespace Oblatix.CyveTor.Shared.Client;

public interface IClientContextAccessor
{
    ClientContext Context { get; }
}
