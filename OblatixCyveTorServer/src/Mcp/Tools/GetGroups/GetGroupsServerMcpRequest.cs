/*
 * Describes the input of the get-groups MCP tool and converts it into the shared
 * GetGroupsForMcpRequest that the mediator handles. GetGroupsServerMcpTool.GetGroups calls
 * CreateMediatorRequest first and then sends the result. The Filter text is an OData $filter
 * string, and it is forwarded without being parsed here.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;

/// <summary>
/// Fields is the only required parameter. Unlike the summary request, this one has no date range,
/// and SummaryTypes is an array that may be null. The OData examples in the Filter description show
/// callers the syntax they can use.
/// </summary>
public record GetGroupsServerMcpRequest(
	[Description(
		"Group fields to include. Available fields: key, summaryType, name, timeline/key, timeline/type. When timeline fields are requested, the groups table includes timelineRef and the response includes a timelines table.")]
	string[] Fields,
	[Description("Summary type filter. Use null for all summary types.")]
	SummaryTypeModel[]? SummaryTypes = null,
	[Description("Timeline key filter. Use null for all timelines.")]
	string[]? TimelineKeys = null,
	[Description("Group key filter. Use null for all groups.")]
	string[]? GroupKeys = null,
	[Description("OData $filter to apply to the results. All fields can be used. " +
	             "Use only if other filters are not adequate. Use case-insensitive filtering by default.\n" +
	             "Examples:\n" +
	             "- key eq '7c9e6679-7425-40de-944b-e07fc1f90ae7'\n" +
	             "- contains(tolower(name), 'project')\n" +
	             "- summaryType eq 'Application'\n" +
	             "- tolower(summaryType) eq 'document'\n" +
	             "- timeline/key eq '3fa85f64-5717-4562-b3fc-2c963f66afa6'\n" +
	             "- timeline/type eq 'CyveTor/Applications'\n" +
	             "- contains(tolower(name), 'client') and timeline/type eq 'CyveTor/Documents'")]
	string? Filter = null,
	[Description(
		"Whose data to include. Defaults to currentUser. currentUser - only data for the current user. allUsers - data for all users the current user is authorized to see. selectedUsers - only data for the user IDs listed in userIds.")]
	UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
	[Description("User IDs to include. Use only when scope is selectedUsers, must include at least one ID.")]
	int[]? UserIds = null,
	[Description("Maximum number of rows to return. Valid range is 1 to 10000. Default is 10000.")]
	int MaxRowCount = 10000)
{
	// CreateUserFilter merges UserScope and UserIds into one filter object. All other values,
	// including MaxRowCount with no range check, are passed positionally in constructor order.
	public GetGroupsForMcpRequest CreateMediatorRequest()
	{
		return new GetGroupsForMcpRequest(Fields, SummaryTypes, TimelineKeys, GroupKeys, Filter,
			UserScope.CreateUserFilter(UserIds), MaxRowCount);
	}
}
