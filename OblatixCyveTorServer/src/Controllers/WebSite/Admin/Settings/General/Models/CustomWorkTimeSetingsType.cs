namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// Whether a part of a user's work time follows the settings for everyone, is the user's own, or
/// is off for the user.
/// </summary>
public enum CustomWorkTimeSetingsType
{
    Inherit,
    Custom,
    Disabled
}
