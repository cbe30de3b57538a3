
namespace Oblatix.CyveTor.Shared.AppSettings;

public static class EmailSettingsExtensions
{
    /// <summary>
    /// The outgoing mail account, or null while no mail server is set.
    /// </summary>
    public static EmailSettings? GetEmail(this IGlobalAppSettingsSnapshot snapshot)
    {
        var hostName = snapshot.Get<string?>("email.hostName");

        return string.IsNullOrEmpty(hostName)
            ? null
            : new EmailSettings(
                hostName,
                snapshot.Get<int?>("email.port") ?? 587,
                snapshot.Get<bool>("email.sslEnabled"),
                snapshot.Get<bool>("email.authEnabled"),
                snapshot.Get<string?>("email.username"),
                snapshot.Get<string?>("email.password"),
                snapshot.Get<string?>("email.fromAddress") ?? snapshot.Get<string?>("email.username") ?? "",
                snapshot.Get<string?>("email.fromDisplayName") ?? "CyveTor Report");
    }
}
