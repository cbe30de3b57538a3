/*
 * Builds the entries the connections UI shows for the web source plug-in, from the connections in
 * the current settings snapshot. Each entry is named with the translated timeline source name, or
 * a default when there is none. Each stored connection gets a settings action (GET) and a
 * disconnect action (POST), both aimed at the plug-in's API with the connection's id. The add-new
 * entry for the connection types and onboarding lists aims at the settings action with a freshly
 * generated id.
 */
using CyveTor.Server.Plugins.WebSource.Settings;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace CyveTor.Server.Plugins.WebSource;

/// <summary>
/// The web source connections of the current user, and the kind that adds one (a new id opens
/// an empty settings form).
/// </summary>
public class WebSourceConnectionProvider(GlobalAppSettings globalAppSettings, TranslationCache translationCache, ConnectionUrls connectionUrls) : IConnectionProvider
{
    private const string IconName = "web-source.svg";

    /// <summary>
    /// Nothing is offered here. Only user connections, connection types and onboarding entries
    /// carry content.
    /// </summary>
    public Task<Connection[]> GetConnectionsConfigurationAsync(CancellationToken cancellationToken) => Task.FromResult<Connection[]>([]);

    public async Task<Connection[]> GetMyConnectionsAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Falls back to the default device name when the translation has no entry for the source
        // key. The same lookup recurs in the two methods below.
        var type = translation.Mapper.GetValueOrDefault(SettingsService.DefaultTimelineSourceKey) ?? SettingsService.DefaultTimelineDeviceName;
        // A connection without settings shows an empty URL, and no stored list yields an empty
        // array. The settings label is translated with an English fallback; the disconnect label
        // is fixed.
        return (globalAppSettings.GetSnapshot().GetWebSourceConnections() ?? []).Select(c => new Connection(c.Name, c.Settings?.Url ?? "", type,
        [
            new ConnectionAction(translation.Mapper.GetValueOrDefault("settings") ?? "Settings", connectionUrls.ApiAction("settings", c.Id), actionType: ConnectionActionType.Get),
            new ConnectionAction("Disconnect", connectionUrls.ApiAction("disconnect", c.Id), actionType: ConnectionActionType.Post)
        ], IconName)).ToArray();
    }

    public async Task<ConnectionType?[]> GetConnectionTypesAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var name = translation.Mapper.GetValueOrDefault(SettingsService.DefaultTimelineSourceKey) ?? SettingsService.DefaultTimelineDeviceName;
        return [new ConnectionType(name, "Activities read from a web address", NewConnectionAction(name), IconName)];
    }

    public async Task<OnboardingConnection[]> GetConnectionsForOnboardingAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var name = translation.Mapper.GetValueOrDefault(SettingsService.DefaultTimelineSourceKey) ?? SettingsService.DefaultTimelineDeviceName;
        return [new OnboardingConnection(WebSourceModule.PluginId, name, "Activities read from a web address", false, NewConnectionAction(name), IconName)];
    }

    /// <summary>
    /// A new GUID is made on each call, so every listing hands out a different id for the add
    /// action.
    /// </summary>
    private ConnectionAction NewConnectionAction(string name) =>
        new(name, connectionUrls.ApiAction("settings", Guid.NewGuid().ToString()), actionType: ConnectionActionType.Get);
}
