using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// One header cell per chart date; the count and link members default to null for callers that only
/// need the date and its day type.
/// </summary>
public record LeaveChartHeaderItem(
    DateOnly Date, 
    DayWorkTypeInfoViewModel? WorkType, 
    int? LeavesCount, 
    PersonalLeaveChartLeaveTypeCount[]? LeaveTypesCount = null,
    PersonalLeaveChartLeaveAndWorkTypeCount[]? LeaveAndWorkTypesCount = null,
    string? PrimaryLinkForReport = null,
    string? SecondaryLinkForReport = null);

/// <summary>
/// Optional members default to null, so a bare day-type item carries no leave types or approval
/// state.
/// </summary>
public record LeaveChartModelItem(DateOnly Date, DayWorkTypeInfoViewModel? WorkType = null, PersonalLeaveChartLeaveTypeWithUsernames[]? LeaveTypes = null, LeaveApprovalStatusModel? LeaveApprovalState = null);

public record PersonalLeaveChartLeaveTypeCount(LeaveType LeaveType, int Count);
/// <summary>
/// LeaveType and DayWorkType are nullable, so an entry can carry only a leave type or only a day
/// type for its date.
/// </summary>
public record PersonalLeaveChartLeaveAndWorkTypeCount(LeaveType? LeaveType, int LeaveCount, DayWorkType? DayWorkType, DateOnly Date);

public record PersonalLeaveChartLeaveTypeWithUsernames(LeaveType LeaveType, IReadOnlyCollection<string> Usernames);
