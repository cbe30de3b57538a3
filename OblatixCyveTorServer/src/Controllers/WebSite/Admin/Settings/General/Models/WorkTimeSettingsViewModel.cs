using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// The work-time page: the settings for everyone, the users to give their own work time, the
/// active-time settings and the users' own work times.
/// </summary>
public class WorkTimeSettingsViewModel
{
    public GeneralSettings Settings { get; set; }
    public WorkTimeUser[] Users { get; set; }
    public WortTimeActiveTimeSettings ActiveTimeSettings { get; set; }
    public WorkTimeCustomWorkTimeSettings[] CustomWorkTimeSettings { get; set; }
}
