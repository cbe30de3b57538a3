/*
 * Opens a scope for one user's tenant, which ends when disposed.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface ITenantScopeFactory
{
    IDisposable Create(int userId);
}
