/*
 * The sign-in form: username, password and whether the sign-in persists.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

public class LoginViewModel
{
    public string? Username { get; set; }

    public string? Password { get; set; }

    public bool RememberMe { get; set; }
}
