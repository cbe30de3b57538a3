namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// What kind of day a date is, and the name of a work-free day.
/// </summary>
public record DayWorkTypeInfoModel(DayWorkType Type, string Name);
