using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The client settings kept in the setting "clientSettings".
/// </summary>
public static class ClientSettingsExtensions
{
    private const string Key = "clientSettings";

    private static readonly ClientSettings.ClientSettings Default = new("{}", true, "{}", []);

    /// <summary>
    /// Null while none are stored.
    /// </summary>
    public static ClientSettings.ClientSettings? GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ClientSettings.ClientSettings?>(Key);

    /// <summary>
    /// The stored client settings, or the defaults while none are stored.
    /// </summary>
    public static ClientSettings.ClientSettings GetClientSettings(this IGlobalAppSettingsUpdater updater) => updater.Get<ClientSettings.ClientSettings?>(Key) ?? Default;

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings.ClientSettings clientSettings) => updater.Update(Key, clientSettings);
}
