using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

/// <summary>
/// The mail settings form. A stored password is never sent: it shows as the placeholder
/// "xxxxxxxxx", which the test mail takes as "use the stored one".
/// </summary>
public class EmailModel
{
    public const string PasswordPlaceholder = "xxxxxxxxx";

    public EmailModel(IGlobalAppSettingsSnapshot snapshot)
    {
        var settings = snapshot.GetEmailSettings();
        FromMail = settings.EmailFromDisplayName;
        FromMailAddress = settings.EmailFromAddress;
        PredefinedSmtpProviderId = settings.EmailSmtpProviderId;
        Port = settings.EmailPort;
        HostName = settings.EmailHostName;
        SslEnabled = settings.EmailSslEnabled;
        AuthEnabled = settings.EmailAuthEnabled;
        Username = settings.EmailUsername;
        Password = settings.EmailPassword == null ? null : PasswordPlaceholder;
    }

    public string FromMail { get; }

    public string? FromMailAddress { get; }

    public int PredefinedSmtpProviderId { get; }

    public int? Port { get; }

    public string? HostName { get; }

    public bool SslEnabled { get; }

    public bool AuthEnabled { get; }

    public string? Username { get; }

    public string? Password { get; }
}
