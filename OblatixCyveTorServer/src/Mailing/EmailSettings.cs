using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Where and how to send mail, and to whom; the password is encrypted.
/// </summary>
public record EmailSettings(
    int PredefinedSmtpProviderId,
    string HostName,
    int Port,
    MailAddress From,
    bool SslEnabled,
    bool AuthEnabled,
    string? Username,
    string? Password,
    string[] Recipients);
