/*
 * Adapts an MCP tool that lists timeline types with their summary types. The request record turns
 * the caller's user scope and optional user IDs into a shared mediator request. The response
 * record copies the mediator's notes and timeline type array back out unchanged.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelineAndSummaryTypes;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

#pragma warning disable CS1591

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelineAndSummaryTypes;

public record GetTimelineAndSummaryTypesServerMcpRequest(
    [property: Description("Whose data to include. Defaults to currentUser. currentUser - only data for the current user. allUsers - data for all users the current user is authorized to see. selectedUsers - only data for the user IDs listed in userIds.")]
    UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
    [property: Description("User IDs to include. Use only when scope is selectedUsers, must include at least one ID.")]
    int[]? UserIds = null
    )
{
    /// <summary>
    /// The scope and IDs become a single user filter through the scope's CreateUserFilter
    /// extension; UserIds stays null unless the caller supplied it.
    /// </summary>
    public GetTimelineAndSummaryTypesForMcpRequest CreateMediatorRequest()
    {
        return new GetTimelineAndSummaryTypesForMcpRequest(
            UserScope.CreateUserFilter(UserIds));
    }
}

public record GetTimelineAndSummaryTypesServerMcpResponse(
    [property: Description("Result notes.")]
    string? Notes = null,
    [property: Description("Timeline types including summary types for each timeline type, if any.")]
    TimelineTypeInfoModel[]? TimelineTypes = null
    )
{
    public static GetTimelineAndSummaryTypesServerMcpResponse CreateFromMediatorResponse(GetTimelineAndSummaryTypesForMcpResponse response)
    {
        return new GetTimelineAndSummaryTypesServerMcpResponse(
            response.Notes,
            response.TimelineTypes
            );
    }
}
