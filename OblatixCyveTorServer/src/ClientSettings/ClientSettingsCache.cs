/*
 * Serves per-user client settings from a cache entry that is refreshed on read, guarded by one
 * lock shared by reads and by settings-scope change notifications.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsCache : IClientSettingsCache
{
    private readonly GlobalAppSettings _appSettings;
    private ClientSettingsCacheEntry _cache;
    private readonly object _syncRoot = new object();

    public ClientSettingsCache(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;
        appSettings.ScopeUpdatedObservable.SafeSubscribe(OnScopeUpdated);
    }

    public ClientSettingsCacheContent Get(int userId)
    {
        lock (_syncRoot)
        {
            // Each read passes the current entry, which is null before the first read, to the
            // updater and keeps whatever it returns.
            _cache = ClientSettingsCacheUpdater.UpdateCache(_cache, _appSettings);

            // Users absent from UserSpecific, or all users when it is null, get EveryoneElse.
            return _cache.UserSpecific?.GetValueOrDefault(userId) ?? _cache.EveryoneElse;
        }
    }

    private void OnScopeUpdated(SettingsScope settingsScope)
    {
        lock (_syncRoot)
        {
            if (_cache != null)
            {
                _cache.IsDirty = true;
            }
        }
    }
}
