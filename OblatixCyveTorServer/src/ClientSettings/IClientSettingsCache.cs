/*
 * Gives the cached client settings content that applies to a user id.
 */
namespace Oblatix.CyveTor.Server.ClientSettings;

public interface IClientSettingsCache
{
    ClientSettingsCacheContent Get(int userId);
}
