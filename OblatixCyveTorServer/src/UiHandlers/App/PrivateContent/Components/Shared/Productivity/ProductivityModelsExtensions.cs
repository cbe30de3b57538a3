/*
 * Converts the shared assignee and productivity enums to and from their UI model enums, and turns
 * raw group numbers into assignment group types through ReportGroupType. Each nullable overload
 * holds a mapping table, and its non-nullable twin widens the argument to nullable, reuses that
 * table and unwraps the result.
 */
using System.Diagnostics.CodeAnalysis;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;

public static class ProductivityModelsExtensions
{
	/// <summary>
	/// The unwrap cannot fail: a non-null input either matches a named member or throws, so the
	/// nullable overload returns a value.
	/// </summary>
	public static AssigneeTypeModel ToAssigneeTypeModel(this AssigneeType assigneeType)
		=> ((AssigneeType?)assigneeType).ToAssigneeTypeModel()!.Value;

	/// <summary>
	/// The attribute lets nullable analysis treat the result as non-null when the argument is
	/// non-null. A value outside the named members, such as one cast from an unused integer, throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	[return: NotNullIfNotNull(nameof(assigneeType))]
	public static AssigneeTypeModel? ToAssigneeTypeModel(this AssigneeType? assigneeType) =>
		assigneeType switch
		{
			null => null,
			AssigneeType.User => AssigneeTypeModel.User,
			AssigneeType.Team => AssigneeTypeModel.Team,
			_ => throw new ArgumentOutOfRangeException(nameof(assigneeType), assigneeType, null)
		};

	public static AssigneeType ToAssigneeType(this AssigneeTypeModel assigneeType)
		=> ((AssigneeTypeModel?)assigneeType).ToAssigneeType()!.Value;

	[return: NotNullIfNotNull(nameof(assigneeType))]
	public static AssigneeType? ToAssigneeType(this AssigneeTypeModel? assigneeType) =>
		assigneeType switch
		{
			null => null,
			AssigneeTypeModel.User => AssigneeType.User,
			AssigneeTypeModel.Team => AssigneeType.Team,
			_ => throw new ArgumentOutOfRangeException(nameof(assigneeType), assigneeType, null)
		};

	public static ProductivityTypeModel ToProductivityTypeModel(this ProductivityType productivityType)
		=> ((ProductivityType?)productivityType).ToProductivityTypeModel()!.Value;

	/// <summary>
	/// Members are matched by name, not by underlying number, so the two enums may number their
	/// members differently.
	/// </summary>
	[return: NotNullIfNotNull(nameof(productivityType))]
	public static ProductivityTypeModel? ToProductivityTypeModel(this ProductivityType? productivityType) =>
		productivityType switch
		{
			null => null,
			ProductivityType.Ignore => ProductivityTypeModel.Ignore,
			ProductivityType.Productive => ProductivityTypeModel.Productive,
			ProductivityType.Unproductive => ProductivityTypeModel.Unproductive,
			_ => throw new ArgumentOutOfRangeException(nameof(productivityType), productivityType, null)
		};

	public static ProductivityType ToProductivityType(this ProductivityTypeModel productivityType)
		=> ((ProductivityTypeModel?)productivityType).ToProductivityType()!.Value;

	[return: NotNullIfNotNull(nameof(productivityType))]
	public static ProductivityType? ToProductivityType(this ProductivityTypeModel? productivityType) =>
		productivityType switch
		{
			null => null,
			ProductivityTypeModel.Ignore => ProductivityType.Ignore,
			ProductivityTypeModel.Productive => ProductivityType.Productive,
			ProductivityTypeModel.Unproductive => ProductivityType.Unproductive,
			_ => throw new ArgumentOutOfRangeException(nameof(productivityType), productivityType, null)
		};

	/// <summary>
	/// The int is narrowed to byte before the enum cast; in an unchecked context only the low eight
	/// bits remain, so 257 becomes 1.
	/// </summary>
	public static AssignmentGroupType ToAssignmentGroupType(this int groupType)
		=> ((ReportGroupType)(byte)groupType).ToAssignmentGroupType();

	/// <summary>
	/// A byte needs no narrowing and is cast straight to ReportGroupType.
	/// </summary>
	public static AssignmentGroupType ToAssignmentGroupType(this byte groupType)
		=> ((ReportGroupType)groupType).ToAssignmentGroupType();
}
