namespace Oblatix.CyveTor.Server.Mailing.UserAccountMail;

/// <summary>
/// Mails about a user's account.
/// </summary>
public class UserAccountMail(IMailSender mailSender, MailUrlBuilder mailUrlBuilder)
{
    /// <summary>
    /// Sends the set-password link to the user name, which is the user's e-mail address.
    /// </summary>
    public Task SendPasswordResetMailForForgottenPasswordAsync(string username, string secret, CancellationToken cancellationToken)
    {
        var url = mailUrlBuilder.GetSetPasswordUrl(secret);
        return mailSender.SendAsync(new Mail
        {
            To = [username],
            Subject = "Password reset",
            HtmlBody = $"<p>To set a new password, open <a href=\"{url}\">{url}</a>.</p>"
        }, true, cancellationToken);
    }
}
