/*
 * Tells the server's connection pages what to show for Scoro, reading a fresh settings snapshot on
 * each call. It builds the administrators' configuration entry, the caller's own connection, the
 * type offered for adding one, and the onboarding item. Each method first loads the translation
 * for its labels. The actions it returns point at ScoroController endpoints through the injected
 * ConnectionUrls. The configuration's presence decides the configuration actions, the connection
 * type and the onboarding item. The caller's own connection depends only on a stored Scoro user.
 */
using CyveTor.Server.Plugins.Scoro.Settings;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// The Scoro connection: its configuration for the administrators, and for a user, once it is
/// configured, the user's own Scoro user (or the kind that adds it).
/// </summary>
public class ScoroConnectionProvider(GlobalAppSettings globalAppSettings, ISecretEncryption encryption, TranslationCache translationCache, ConnectionUrls connectionUrls) : IConnectionProvider
{
    /// <summary>
    /// Shown untranslated with the connection type and the onboarding item.
    /// </summary>
    private const string Description = "Scoro tasks as tags, tagged time as Scoro time entries";

    public async Task<Connection[]> GetConnectionsConfigurationAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Null until a configuration has been saved; otherwise it comes back with the API key
        // decrypted.
        var configuration = globalAppSettings.GetSnapshot().GetScoroConfiguration(encryption);
        var configure = new ConnectionAction(translation.Mapper["configuration"], connectionUrls.ApiAction("configure"), actionType: ConnectionActionType.Get);
        // Without a configuration only Configure is offered. Once one exists, Settings and Remove
        // follow. The Remove label is not translated.
        ConnectionAction[] actions = configuration == null
            ? [configure]
            :
            [
                configure,
                new ConnectionAction(translation.Mapper["settings"], connectionUrls.ApiAction("settings"), actionType: ConnectionActionType.Get),
                new ConnectionAction("Remove", connectionUrls.ApiAction("removeConfiguration"), actionType: ConnectionActionType.Post)
            ];
        // The subdomain is the shown detail, and it is empty when nothing is configured. Name is
        // passed in two places.
        return [new Connection(Name(translation), configuration?.SubDomain ?? "", Name(translation), actions, ScoroPlugin.IconName)];
    }

    public async Task<Connection[]> GetMyConnectionsAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // A stored Scoro user yields one connection showing its username, with user settings and
        // Disconnect; without one the list is empty. The configuration is not checked here.
        return globalAppSettings.GetSnapshot().GetScoroUserData(encryption) is { } user
            ?
            [
                new Connection(Name(translation), user.Username, Name(translation),
                [
                    UserSettingsAction(translation),
                    new ConnectionAction("Disconnect", connectionUrls.ApiAction("disconnect"), actionType: ConnectionActionType.Post)
                ], ScoroPlugin.IconName)
            ]
            : [];
    }

    public async Task<ConnectionType?[]> GetConnectionTypesAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var snapshot = globalAppSettings.GetSnapshot();
        // Offered only while a configuration exists and no Scoro user is stored, so it disappears
        // once the user settings have stored one.
        return snapshot.GetScoroConfiguration(encryption) != null && snapshot.GetScoroUserData(encryption) == null
            ? [new ConnectionType(Name(translation), Description, UserSettingsAction(translation), ScoroPlugin.IconName)]
            : [];
    }

    public async Task<OnboardingConnection[]> GetConnectionsForOnboardingAsync(CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var snapshot = globalAppSettings.GetSnapshot();
        // Listed whenever a configuration exists. The flag reports whether a Scoro user is already
        // stored.
        return snapshot.GetScoroConfiguration(encryption) != null
            ? [new OnboardingConnection(ScoroPlugin.Id, Name(translation), Description, snapshot.GetScoroUserData(encryption) != null, UserSettingsAction(translation), ScoroPlugin.IconName)]
            : [];
    }

    /// <summary>
    /// Falls back to "Scoro" when the translation has no entry for the source name key.
    /// </summary>
    private static string Name(Translation translation) => translation.Mapper.GetValueOrDefault(SettingsService.SourceName) ?? "Scoro";

    private ConnectionAction UserSettingsAction(Translation translation) =>
        new(translation.Mapper["scoro.settings"], connectionUrls.ApiAction("userSettings"), actionType: ConnectionActionType.Get);
}
