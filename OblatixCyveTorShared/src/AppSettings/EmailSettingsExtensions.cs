namespace Oblatix.CyveTor.Shared.AppSettings;

public static class EmailSettingsExtensions
{
    /// <summary>
    /// The address mail is sent from, or null while no mail server is set.
    /// </summary>
    public static string? GetEmail(this IGlobalAppSettingsSnapshot snapshot)
    {
        return string.IsNullOrEmpty(snapshot.Get<string?>("email.hostName"))
            ? null
            : snapshot.Get<string?>("email.fromAddress") ?? snapshot.Get<string?>("email.username");
    }

    /// <summary>
    /// Whether mail can be sent: a mail server is set.
    /// </summary>
    public static bool GetMailingEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetEmail() != null;

    public static void Delete(this IGlobalAppSettingsUpdater updater, string key) => updater.Update(key, null);
}
