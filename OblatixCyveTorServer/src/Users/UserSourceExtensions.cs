using System.Net.Mail;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public static class UserSourceExtensions
{
    /// <summary>
    /// An e-mail address that the source gives must be one; a source without one is valid.
    /// </summary>
    public static bool ValidateEmail(this IUserSource userSource) => userSource is not CyveTorUser { Email: { } email } || MailAddress.TryCreate(email, out _);
}
