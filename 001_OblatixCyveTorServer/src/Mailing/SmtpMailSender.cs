using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Sends mail over SMTP with the framework's client.
/// </summary>
public class SmtpMailSender(GlobalAppSettings appSettings, ILogger<SmtpMailSender> logger) : IMailSender
{
    public async Task SendAsync(Mail mail, bool throwException = false, CancellationToken cancellationToken = default)
    {
        try
        {
            var settings = appSettings.GetSnapshotForGlobalScope().GetEmail()
                           ?? throw new InvalidOperationException("No mail server is set.");

            using var client = new SmtpClient(settings.HostName, settings.Port) { EnableSsl = settings.SslEnabled };
            if (settings.AuthEnabled)
            {
                client.Credentials = new NetworkCredential(settings.Username, EncryptionHelper.Decrypt(settings.Password));
            }

            using var message = new MailMessage { From = new MailAddress(settings.FromAddress, settings.FromDisplayName), Subject = mail.Subject, Body = mail.HtmlBody, IsBodyHtml = true };
            mail.To.ToList().ForEach(message.To.Add);
            foreach (var attachment in mail.Attachments)
            {
                var part = new System.Net.Mail.Attachment(attachment.FileName) { Name = attachment.Name };
                if (attachment.ContentType != null) part.ContentType.MediaType = attachment.ContentType;
                if (attachment.IsInline)
                {
                    part.ContentId = attachment.ContentId;
                    part.ContentDisposition!.Inline = true;
                }
                message.Attachments.Add(part);
            }

            await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!throwException)
        {
            logger.LogError(e, "Sending mail '{Subject}' failed.", mail.Subject);
        }
    }
}
