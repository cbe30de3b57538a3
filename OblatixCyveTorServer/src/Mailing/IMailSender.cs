namespace Oblatix.CyveTor.Server.Mailing;

public interface IMailSender
{
    /// <summary>
    /// Sends the mail with the stored e-mail settings. A failure is logged, and thrown only with
    /// throwException.
    /// </summary>
    Task SendAsync(Mail mail, bool throwException = false, CancellationToken cancellationToken = default);
}
