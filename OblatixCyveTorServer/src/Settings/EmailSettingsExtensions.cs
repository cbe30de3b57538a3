/*
 * Maps the email.* global settings to one EmailAccountSettings record and back. GetEmailSettings
 * reads all nine keys from a snapshot in one call and fills in defaults for the display name and
 * provider id. Each Set method writes a single key through an updater, and DeleteEmailSettings
 * removes every key listed in Keys.
 */
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The outgoing mail account: the settings email.* (the password stored encrypted).
/// </summary>
public static class EmailSettingsExtensions
{
    /// <summary>
    /// Must list every key that GetEmailSettings reads, so that DeleteEmailSettings leaves none
    /// behind; a new key must be added both here and in the reader.
    /// </summary>
    private static readonly string[] Keys =
    [
        "email.fromDisplayName", "email.fromAddress", "email.smtpProviderId", "email.port", "email.hostName",
        "email.authEnabled", "email.sslEnabled", "email.username", "email.password"
    ];

    public static EmailAccountSettings GetEmailSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing display name falls back to DefaultFromDisplayName and a missing provider id to
        // PredefinedSmtpProviderDic.Custom, while address, port, host, user name and password stay
        // null. The two flags come straight from Get<bool> with no fallback here.
        return new EmailAccountSettings(
            snapshot.Get<string?>("email.fromDisplayName") ?? EmailAccountSettings.DefaultFromDisplayName,
            snapshot.Get<string?>("email.fromAddress"),
            snapshot.Get<int?>("email.smtpProviderId") ?? PredefinedSmtpProviderDic.Custom,
            snapshot.Get<int?>("email.port"),
            snapshot.Get<string?>("email.hostName"),
            snapshot.Get<bool>("email.authEnabled"),
            snapshot.Get<bool>("email.sslEnabled"),
            snapshot.Get<string?>("email.username"),
            snapshot.Get<string?>("email.password"));
    }

    public static void SetEmailFromDisplayName(this IGlobalAppSettingsUpdater updater, string? value) => updater.Update("email.fromDisplayName", value);

    public static void SetEmailFromAddress(this IGlobalAppSettingsUpdater updater, string? value) => updater.Update("email.fromAddress", value);

    public static void SetEmailSmtpProviderId(this IGlobalAppSettingsUpdater updater, int? value) => updater.Update("email.smtpProviderId", value);

    public static void SetEmailPort(this IGlobalAppSettingsUpdater updater, int? value) => updater.Update("email.port", value);

    public static void SetEmailHostName(this IGlobalAppSettingsUpdater updater, string? value) => updater.Update("email.hostName", value);

    public static void SetEmailAuthEnabled(this IGlobalAppSettingsUpdater updater, bool value) => updater.Update("email.authEnabled", value);

    public static void SetEmailSslEnabled(this IGlobalAppSettingsUpdater updater, bool value) => updater.Update("email.sslEnabled", value);

    public static void SetEmailUsername(this IGlobalAppSettingsUpdater updater, string? value) => updater.Update("email.username", value);

    /// <summary>
    /// The password, already encrypted.
    /// </summary>
    public static void SetEmailPassword(this IGlobalAppSettingsUpdater updater, string? value) => updater.Update("email.password", value);

    /// <summary>
    /// Deletes each key of Keys in list order through the same updater.
    /// </summary>
    public static void DeleteEmailSettings(this IGlobalAppSettingsUpdater updater) => Keys.ToList().ForEach(updater.Delete);
}

public record EmailAccountSettings(
    string EmailFromDisplayName,
    string? EmailFromAddress,
    int EmailSmtpProviderId,
    int? EmailPort,
    string? EmailHostName,
    bool EmailAuthEnabled,
    bool EmailSslEnabled,
    string? EmailUsername,
    string? EmailPassword)
{
    /// <summary>
    /// Used by GetEmailSettings when email.fromDisplayName has no value, so the record read on that
    /// path always carries a display name.
    /// </summary>
    public const string DefaultFromDisplayName = "CyveTor Report";
}
