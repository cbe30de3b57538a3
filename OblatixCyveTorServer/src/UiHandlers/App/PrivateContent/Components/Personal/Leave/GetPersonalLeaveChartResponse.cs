/*
 * Records that make up the personal leave chart response: header items with per-type day counts,
 * and one item per date carrying its work type, the leave types on it with their day fractions and
 * usernames, and the approval state.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// One header cell per leave type: its days in all, and of them the working, weekend and work-free
/// days.
/// </summary>
public record LeaveChartHeaderItem(LeaveChartLeaveTypeModel LeaveType, int Count, int WorkDaysCount, int WeekendsCount, int WorkFreeDaysCount);

public record LeaveChartLeaveTypeModel(int Id, string Name, string Color, string? SpecialType, bool IsEditable);

/// <summary>
/// Only Date is required. The weekend and work-free items built by the chart handler set Date and
/// WorkType and leave the other parts null.
/// </summary>
public record LeaveChartModelItem(DateOnly Date, DayWorkTypeInfoViewModel? WorkType = null, PersonalLeaveChartLeaveTypeWithUsernames[]? LeaveTypes = null, LeaveApprovalStatusModel? LeaveApprovalState = null);

public record PersonalLeaveChartLeaveTypeCount(LeaveType LeaveType, int Count);
/// <summary>
/// Pairs a date with an optional leave type and its count, and with an optional work type for that
/// date.
/// </summary>
public record PersonalLeaveChartLeaveAndWorkTypeCount(LeaveType? LeaveType, int LeaveCount, DayWorkType? DayWorkType, DateOnly Date);

/// <summary>
/// A leave type shown on one chart date, with its day fraction, the usernames involved and the id
/// of the leave it comes from.
/// </summary>
public record PersonalLeaveChartLeaveTypeWithUsernames(LeaveChartLeaveTypeModel LeaveType, DayFractionTypeModel DayFractionType, string[] Usernames, int LeaveId);
