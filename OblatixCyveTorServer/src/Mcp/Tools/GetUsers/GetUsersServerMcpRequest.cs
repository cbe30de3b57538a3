/*
 * Input schema of the MCP users tool: the Description attributes describe each parameter to the
 * MCP client. CreateMediatorRequest turns the client's scope and id list into the UserFilter
 * carried by the internal mediator request.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public record GetUsersServerMcpRequest(
    [
        Description(
            "Fields to include. "
                + "Available fields: "
                + $"{GetUsersRequestFields.Id}, {GetUsersRequestFields.Username}, {GetUsersRequestFields.Name}, {GetUsersRequestFields.DisplayName}, {GetUsersRequestFields.Email}, {GetUsersRequestFields.Status}, {GetUsersRequestFields.PrimaryTeamId}"
        )
    ]
        string[] Fields,
    [
        Description(
            "OData $filter applied to the users table. Use case-insensitive filtering by default. Examples:\n"
                + $"- {GetUsersRequestFields.Id} eq 42\n"
                + $"- contains(tolower({GetUsersRequestFields.Username}), 'alice')\n"
                + $"- {GetUsersRequestFields.Status} eq 'Active'\n"
                + $"- contains(tolower({GetUsersRequestFields.Email}), '@company.example')"
        )
    ]
        string? Filter = null,
    [
        Description(
            "Whose data to include. "
                + "Defaults to currentUser. "
                + "currentUser - only data for the current user. "
                + "allUsers - data for all users the current user is authorized to see. "
                + "selectedUsers - only data for the user IDs listed in userIds."
        )
    ]
        UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
    [
        Description(
            "User IDs to include. Use only when scope is selectedUsers, must include at least one ID."
        )
    ]
        int[]? UserIds = null
)
{
    // The scope defaults to CurrentUser, so a call without a scope covers only the caller; UserIds
    // is passed on whatever the scope, and CreateUserFilter decides how to use it.
    public GetUsersForMcpRequest CreateMediatorRequest() =>
        new(Fields, Filter, UserScope.CreateUserFilter(UserIds));
}
