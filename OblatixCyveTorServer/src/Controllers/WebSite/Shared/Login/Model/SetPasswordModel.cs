/*
 * A new password and its optional confirmation; see ValidateSetPasswordModelAsync.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

public class SetPasswordModel
{
    public string? Password { get; set; }

    public string? ConfirmPassword { get; set; }
}
