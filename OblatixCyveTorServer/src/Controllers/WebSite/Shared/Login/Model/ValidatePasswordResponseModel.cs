/*
 * The outcome of a password check, with its message.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

public class ValidatePasswordResponseModel
{
    public string Message { get; set; }

    public bool Success { get; set; }
}
