/*
 * Kinds of calendar day: working, work-free or weekend.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

public enum DayWorkType
{
    WorkDay,
    WorkFreeDay,
    Weekend
}
