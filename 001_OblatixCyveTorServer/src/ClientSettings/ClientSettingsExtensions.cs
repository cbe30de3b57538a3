using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// The client settings kept in the setting "clientSettings".
/// </summary>
public static class ClientSettingsExtensions
{
    private const string Key = "clientSettings";

    private static readonly ClientSettings Default = new("{}", true, "{}", []);

    /// <summary>
    /// Null while none are stored.
    /// </summary>
    public static ClientSettings? GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ClientSettings?>(Key);

    /// <summary>
    /// The stored client settings, or the defaults while none are stored.
    /// </summary>
    public static ClientSettings GetClientSettings(this IGlobalAppSettingsUpdater updater) => updater.Get<ClientSettings?>(Key) ?? Default;

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings) => updater.Update(Key, clientSettings);
}
