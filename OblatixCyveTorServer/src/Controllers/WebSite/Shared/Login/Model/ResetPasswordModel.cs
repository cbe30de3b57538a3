/*
 * The form that asks for a password reset by email address.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

public class ResetPasswordModel
{
    public string? Email { get; set; }
}
