/*
 * Defines the input of a group-summary MCP tool call and turns it into the shared mediator
 * request. CreateMediatorRequest copies the values across and folds UserScope and UserIds into a
 * single user filter.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroupSummary;

/// <summary>
/// Only Fields, FromDate, ToDate and SummaryType are required. The optional parameters default to
/// null, to the current user, and to 10000 rows. The description text on each parameter is the
/// guidance callers get for it.
/// </summary>
public record GetGroupSummaryServerMcpRequest(
	[Description("Fields to include. Available fields: key, name, duration")]
	string[] Fields,
	[Description("From date (inclusive). Format: YYYY-MM-DD")]
	DateOnly FromDate,
	[Description("To date (inclusive). Format: YYYY-MM-DD")]
	DateOnly ToDate,
	[Description("Summary type filter.")] SummaryTypeModel SummaryType,
	[Description("Timeline key filter. Use null for all timelines.")]
	string[]? TimelineKeys = null,
	[Description("Group key filter. Use null for all groups.")]
	string[]? GroupKeys = null,
	[Description("Group by time interval into time buckets. Use null for no grouping.")]
	GroupByTimeModel? GroupByTime = null,
	[Description("Minimum total duration filter. Null for all durations.")]
	TimeSpan? MinTotalDuration = null,
	[Description(
		"Whose data to include. Defaults to currentUser. currentUser - only data for the current user. allUsers - data for all users the current user is authorized to see. selectedUsers - only data for the user IDs listed in userIds.")]
	UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
	[Description("User IDs to include. Use only when scope is selectedUsers, must include at least one ID.")]
	int[]? UserIds = null,
	[Description(
		"Maximum total number of summary rows to return. Default is 10000. Valid range is 1 to 10000.")]
	int MaxRowCount = 10000)
{
	/// <summary>
	/// Values pass through unchanged, so nothing here checks MaxRowCount against 1 to 10000 or
	/// requires UserIds when the scope is selectedUsers. Arguments are positional and must follow
	/// the constructor's parameter order.
	/// </summary>
	public GetGroupSummaryForMcpRequest CreateMediatorRequest()
	{
		return new GetGroupSummaryForMcpRequest(Fields, FromDate, ToDate, SummaryType, TimelineKeys,
			GroupKeys, GroupByTime, MinTotalDuration, UserScope.CreateUserFilter(UserIds), MaxRowCount);
	}
}
