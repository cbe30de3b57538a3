/*
 * Reads and writes the Scoro entries of one settings scope under four keys. Secrets are encrypted
 * on write and decrypted on read, so callers only ever handle plain values. Which scope applies is
 * decided by the snapshot or updater passed in.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// The Scoro settings of a scope: the configuration (API key encrypted), the user's Scoro user
/// (token encrypted), the settings and the date time is synced from.
/// </summary>
public static class ScoroSettingsExtensions
{
    /// <summary>
    /// These four keys are exactly the ones DeleteScoro clears; a new key belongs in its list too.
    /// </summary>
    private const string ConfigurationKey = "scoro.configuration";
    private const string UserKey = "scoro.user";
    private const string SettingsKey = "scoro.settings";
    private const string SyncStartDateKey = "scoro.syncStartDate";

    /// <summary>
    /// The with expression returns a decrypted copy and leaves the stored record's encrypted key as
    /// it is. Null comes back when nothing is stored.
    /// </summary>
    public static Configuration? GetScoroConfiguration(this IGlobalAppSettingsSnapshot snapshot, ISecretEncryption encryption) =>
        snapshot.Get<Configuration?>(ConfigurationKey) is { } stored ? stored with { ApiKey = encryption.Decrypt(stored.ApiKey) } : null;

    public static void SetScoroConfiguration(this IGlobalAppSettingsUpdater updater, Configuration configuration, ISecretEncryption encryption) =>
        updater.Update(ConfigurationKey, configuration with { ApiKey = encryption.Encrypt(configuration.ApiKey) });

    /// <summary>
    /// Same pattern as the configuration, with the sign-in token as the secret.
    /// </summary>
    public static ScoroUser? GetScoroUserData(this IGlobalAppSettingsSnapshot snapshot, ISecretEncryption encryption) =>
        snapshot.Get<ScoroUser?>(UserKey) is { } stored ? stored with { UserToken = encryption.Decrypt(stored.UserToken) } : null;

    /// <summary>
    /// The token is encrypted in a copy before the update, so the caller's ScoroUser keeps the
    /// plain token.
    /// </summary>
    public static void SetScoroUserData(this IGlobalAppSettingsUpdater updater, ScoroUser user, ISecretEncryption encryption) =>
        updater.Update(UserKey, user with { UserToken = encryption.Encrypt(user.UserToken) });

    public static ScoroSettings? GetScoroSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ScoroSettings?>(SettingsKey);

    public static void SetScoroSettings(this IGlobalAppSettingsUpdater updater, ScoroSettings settings) => updater.Update(SettingsKey, settings);

    public static DateOnly? GetScoroSyncStartDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DateOnly?>(SyncStartDateKey);

    /// <summary>
    /// Null is passed through to the updater as is.
    /// </summary>
    public static void SetScoroSyncStartDate(this IGlobalAppSettingsUpdater updater, DateOnly? date) => updater.Update(SyncStartDateKey, date);

    /// <summary>
    /// Removes every Scoro setting of the updater's scope.
    /// </summary>
    public static void DeleteScoro(this IGlobalAppSettingsUpdater updater)
    {
        foreach (var key in new[] { ConfigurationKey, UserKey, SettingsKey, SyncStartDateKey })
        {
            updater.Update(key, null);
        }
    }
}
