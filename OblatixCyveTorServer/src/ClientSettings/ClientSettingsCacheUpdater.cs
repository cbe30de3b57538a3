using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsCacheUpdater
{
    /// <summary>
    /// Keeps a clean entry; otherwise builds one from the global client settings (an empty JSON
    /// object when none are stored). The ETag is a hash of the content.
    /// </summary>
    public static ClientSettingsCacheEntry UpdateCache(ClientSettingsCacheEntry? current, GlobalAppSettings appSettings)
    {
        if (current is { IsDirty: false })
        {
            return current;
        }

        var content = appSettings.GetSnapshotForGlobalScope().GetClientSettings()?.Global ?? "{}";
        var etag = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)))[..32];

        return new ClientSettingsCacheEntry(null, new ClientSettingsCacheContent(content, etag));
    }
}
