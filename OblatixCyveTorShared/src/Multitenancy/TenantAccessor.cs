namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// The tenant of the current async flow. With multitenancy off every context is the whole server.
/// </summary>
public class TenantAccessor : ITenantAccessor, ITenantScopeFactory
{
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly AsyncLocalAccessor<Tenant> _tenant = new(() => new Tenant(null));

    public TenantAccessor(IMultitenancySettings multitenancySettings)
    {
        _multitenancySettings = multitenancySettings;
    }

    public Tenant Tenant => _tenant.Value;

    public IDisposable Create(int userId)
    {
        return _multitenancySettings.Enabled ? _tenant.CreateScope(new Tenant(userId)) : Disposable.Empty;
    }
}
