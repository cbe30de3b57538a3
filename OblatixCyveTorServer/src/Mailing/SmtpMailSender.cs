/*
 * Sends a Mail over SMTP. The first SendAsync builds EmailSettings from the global-scope settings
 * and the mail's To list. It then hands them to the second SendAsync, which opens the client, adds
 * credentials, recipients and attachments, and sends. Failures in the first are logged and
 * swallowed unless throwException is set; the second lets them propagate.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Sends mail over SMTP with the framework's client, with the stored mail account or given
/// settings.
/// </summary>
public class SmtpMailSender(GlobalAppSettings appSettings, ILogger<SmtpMailSender> logger) : IMailSender
{
    public async Task SendAsync(Mail mail, bool throwException = false, CancellationToken cancellationToken = default)
    {
        try
        {
            var stored = appSettings.GetSnapshotForGlobalScope().GetEmailSettings();
            // Without a sender address this throws, and the catch below logs it unless
            // throwException is true.
            var from = appSettings.GetSnapshotForGlobalScope().GetEmail() ?? throw new InvalidOperationException("No mail server is set.");
            // The port falls back to 587 when unset, and the host name is expected to be set.
            var settings = new EmailSettings(stored.EmailSmtpProviderId, stored.EmailHostName!, stored.EmailPort ?? 587,
                new MailAddress(from, stored.EmailFromDisplayName), stored.EmailSslEnabled, stored.EmailAuthEnabled,
                stored.EmailUsername, stored.EmailPassword, mail.To);

            await SendAsync(settings, mail, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!throwException)
        {
            logger.LogError(e, "Sending mail '{Subject}' failed.", mail.Subject);
        }
    }

    public async Task SendAsync(EmailSettings settings, Mail mail, CancellationToken cancellationToken)
    {
        using var client = new SmtpClient(settings.HostName, settings.Port) { EnableSsl = settings.SslEnabled };
        if (settings.AuthEnabled)
        {
            // The stored password is encrypted; it is decrypted only here, when authentication is
            // on.
            client.Credentials = new NetworkCredential(settings.Username, EncryptionHelper.Decrypt(settings.Password));
        }

        using var message = new MailMessage { From = settings.From, Subject = mail.Subject, Body = mail.HtmlBody, IsBodyHtml = true };
        // Recipients are trimmed and empty entries are skipped, so a blank or padded entry does
        // not become an invalid address.
        settings.Recipients.Select(r => r.Trim()).Where(r => r.Length > 0).ToList().ForEach(message.To.Add);
        foreach (var attachment in mail.Attachments)
        {
            // The attachment is read from the file at FileName, and Name is the file name the
            // recipient sees.
            var part = new System.Net.Mail.Attachment(attachment.FileName) { Name = attachment.Name };
            if (attachment.ContentType != null)
            {
                part.ContentType.MediaType = attachment.ContentType;
            }

            if (attachment.IsInline)
            {
                part.ContentId = attachment.ContentId;
                // Inline parts carry a ContentId so the HTML body can refer to them.
                part.ContentDisposition!.Inline = true;
            }

            message.Attachments.Add(part);
        }

        await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
    }
}
