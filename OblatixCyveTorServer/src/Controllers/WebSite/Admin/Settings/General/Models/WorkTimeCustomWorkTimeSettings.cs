/*
 * Turns one user's stored custom work-time settings into the form's shape, mapping each optional
 * setting's enabled flag to inherit, custom or disabled.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// One user's own work time in the form the page sends it back.
/// </summary>
public class WorkTimeCustomWorkTimeSettings : CustomWorkTimeSettingsDto
{
    public WorkTimeCustomWorkTimeSettings(CustomWorkTimeSettings settings)
    {
        OwnerId = settings.OwnerId;
        RequiredPresenceType = GetType(settings.RequiredPresence?.Enabled);
        RequiredPresenceFrom = settings.RequiredPresence?.StartTimeOfDay?.ToTimeSpan();
        RequiredPresenceTo = settings.RequiredPresence?.EndTimeOfDay?.ToTimeSpan();
        ExpectedUserWorkHours = settings.ExpectedWorkHours?.Hours;
        ExpectedUserWorkHoursType = GetType(settings.ExpectedWorkHours?.Enabled);
    }

    /// <summary>
    /// A missing setting (null) gives Inherit, true gives Custom and false gives Disabled. For
    /// example, with no RequiredPresence the type is Inherit and From and To stay null.
    /// </summary>
    private static CustomWorkTimeSetingsType GetType(bool? enabled) => enabled switch
    {
        null => CustomWorkTimeSetingsType.Inherit,
        true => CustomWorkTimeSetingsType.Custom,
        false => CustomWorkTimeSetingsType.Disabled
    };
}
