using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// The attendance From..To of the team's members or of the users (everyone's when neither is
/// given), by user or (GroupBy Team) by team: workdays active, absent and on leave, and active
/// work-free days. GroupBy is a GroupByUnit (Day when not given); DaysOfWeek and HoursOfDay narrow
/// the activity counted.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetAttendanceReportsRequest(DateOnly From, DateOnly To, int? TeamId, string[] UserIds, int? GroupBy, string? DaysOfWeek, string? HoursOfDay)
    : IRequest<GetAttendanceReportResponse>;

public record GetAttendanceReportResponse(AttendanceReportItemModel[] Items, AttendanceReportHeaderModel Header);

public record AttendanceReportItemModel(string? GroupId, string GroupName, int ActiveWorkdayCount, int AbsentWorkdayCount, int ActiveWorkFreeDayCount, int LeaveWorkdaysCount,
    int TotalWorkdayCount);

public record AttendanceReportHeaderModel(int TotalWorkdays, int TotalActiveWorkdays, int TotalAbsentWorkdays, int TotalActiveWorkFreeDays, int TotalLeaveDays, decimal? PercentWorkdaysWorked);
