namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A mail to send: recipients, subject, HTML body and attachments.
/// </summary>
public class Mail
{
    public string[] To { get; set; } = [];

    public string Subject { get; set; } = "";

    public string HtmlBody { get; set; } = "";

    public Attachment[] Attachments { get; set; } = [];
}
