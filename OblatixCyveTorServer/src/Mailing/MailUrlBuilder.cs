using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Absolute links for mails, on the address of the current request.
/// </summary>
public class MailUrlBuilder(UrlHelper urlHelper)
{
    public string GetSetPasswordUrl(string plainSecret) => urlHelper.GetAbsoluteUrl("setPassword/" + Uri.EscapeDataString(plainSecret));
}
