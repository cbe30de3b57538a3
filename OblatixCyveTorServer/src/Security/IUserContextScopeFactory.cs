namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Runs the rest of the current flow as the user of the context, until the result is disposed.
/// </summary>
public interface IUserContextScopeFactory
{
    IDisposable Create(UserContext userContext);
}
