namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// Whether the account that the trackers sign in with can sign in.
/// </summary>
public enum ClientValidStatus
{
    Valid,
    Invalid,
    InvalidPassword
}
