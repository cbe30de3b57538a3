namespace Oblatix.CyveTor.Shared.Client;

/// <summary>
/// Holds the client context for the current async flow. Without one, the server's clock stands in.
/// </summary>
public class ClientContextAccessor : IClientContextAccessor, IClientContextScopeFactory
{
    private readonly AsyncLocalAccessor<ClientContext> _context = new(() => new ClientContext(DateTimeOffset.Now));

    public ClientContext Context => _context.Value;

    public IDisposable Create(ClientContext context) => _context.CreateScope(context);
}
