namespace Oblatix.CyveTor.Shared.UiWebApiModel.LeaveApi;

public record GetAllLeaveTypesResponse(LeaveTypeItem[] LeaveTypes);

/// <summary>
/// A leave type; a special one (SpecialType named) is not editable.
/// </summary>
public record LeaveTypeItem(int Id, string Name, string Color, string? SpecialType, bool IsEditable);
