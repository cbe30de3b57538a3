namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The outgoing mail account, from the settings email.*; the password is stored encrypted.
/// </summary>
public record EmailSettings(
    string HostName,
    int Port,
    bool SslEnabled,
    bool AuthEnabled,
    string? Username,
    string? Password,
    string FromAddress,
    string FromDisplayName);
