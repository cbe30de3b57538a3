/*
 * Holds the current UserContext in an async-local slot and serves the user, token and settings
 * scopes from it. Create opens both a user-context scope and a tenant scope keyed by the user's
 * id. The returned handle closes them in reverse order.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserContextAccessor : IUserContextScopeFactory, IUserAccessor, IAuthorizationTokenAccessor, ISettingsScopesAccessor
{
    private readonly ITenantScopeFactory _tenantScopeFactory;
    private readonly AsyncLocalAccessor<UserContext> _accessor;

    /// <summary>
    /// Throws outside a scope; callers that may run without a user should check HasValue first.
    /// </summary>
    public ServerUser User => _accessor.Value?.User 
                              ?? throw new InvalidOperationException("User context not set");

    public bool HasValue => _accessor.Value != null;

    /// <summary>
    /// Outside a scope, Token gives AuthorizationToken.NotSet and Scopes gives null.
    /// </summary>
    public AuthorizationToken Token => _accessor.Value?.AuthorizationToken ?? AuthorizationToken.NotSet;

    public SettingsScope[]? Scopes => _accessor.Value?.SettingsScopes;

    public UserContextAccessor(ITenantScopeFactory tenantScopeFactory)
    {
        _tenantScopeFactory = tenantScopeFactory;
        // The default of null makes reads outside any Create scope see no context.
        _accessor = new AsyncLocalAccessor<UserContext>(() => null);
    }

    public IDisposable Create(UserContext userContext)
    {
        var userContextScope = _accessor.CreateScope(userContext);
        var tenantScope = _tenantScopeFactory.Create(userContext.User.UserId);
        return new Disposable(() =>
        {
            // The tenant scope, opened last, is closed first.
            tenantScope.Dispose();
            userContextScope.Dispose();
        });
    }
}
