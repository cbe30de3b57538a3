/*
 * A username and password sent to be checked.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

public class ValidatePasswordModel
{
    public string? Username { get; set; }

    public string? Password { get; set; }
}
