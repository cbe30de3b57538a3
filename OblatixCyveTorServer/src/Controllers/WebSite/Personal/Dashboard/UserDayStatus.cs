namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// How a user's day went: on leave, absent, present (working, when active in the last minutes
/// today), away, and the late arrival, early leave and overtime marks.
/// </summary>
public enum UserDayStatus
{
    Present,
    Working,
    Away,
    Absent,
    Leave,
    LateArrival,
    EarlyLeave,
    OvertimeViolation
}
