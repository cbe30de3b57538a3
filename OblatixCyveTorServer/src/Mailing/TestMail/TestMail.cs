namespace Oblatix.CyveTor.Server.Mailing.TestMail;

/// <summary>
/// Sends a test mail with settings that are not stored yet; a failure is thrown.
/// </summary>
public class TestMail(SmtpMailSender mailSender)
{
    public Task SendAsync(EmailSettings settings)
    {
        return mailSender.SendAsync(settings, new Mail
        {
            To = settings.Recipients,
            Subject = "CyveTor Server test mail",
            HtmlBody = "<p>This is a test mail from CyveTor Server.</p>"
        }, CancellationToken.None);
    }
}
