/*
 * Holds the server URL, which may be null, and whether it is editable.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

public class ServerSettingsViewModel
{
    public string? ServerUrl { get; set; }
    public bool IsServerUrlEditable { get; set; }
}
