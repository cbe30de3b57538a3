namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// One user's own work time as the page sends it.
/// </summary>
public class CustomWorkTimeSettingsDto
{
    public int OwnerId { get; set; }
    public CustomWorkTimeSetingsType RequiredPresenceType { get; set; }
    public TimeSpan? RequiredPresenceFrom { get; set; }
    public TimeSpan? RequiredPresenceTo { get; set; }
    public double? ExpectedUserWorkHours { get; set; }
    public CustomWorkTimeSetingsType ExpectedUserWorkHoursType { get; set; }
}
