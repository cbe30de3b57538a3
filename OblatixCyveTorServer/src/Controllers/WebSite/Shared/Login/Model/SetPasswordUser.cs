namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;

/// <summary>
/// Whose password a set-password secret sets.
/// </summary>
public class SetPasswordUser
{
    public string Name { get; set; }

    public string Username { get; set; }
}
