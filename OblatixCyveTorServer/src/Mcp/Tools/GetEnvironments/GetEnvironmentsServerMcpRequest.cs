using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetEnvironments;

/// <summary>
/// UserScope defaults to CurrentUser and UserIds to null. A call that sends only Fields therefore
/// passes CurrentUser with null IDs to CreateUserFilter.
/// </summary>
public record GetEnvironmentsServerMcpRequest(
    [property: Description("Fields to include. Available fields: id, name, application, operatingSystem, user/id, user/username, user/name, user/displayName, user/email, user/status. Requesting any user/* field adds an ownerRef column to the environments table pointing to the matching row in the users table. user/displayName is a computed value: user/name if non-empty, else user/username without domain.")]
    string[] Fields,
    [property: Description("OData $filter to apply to the results. All fields can be used. Use case-insensitive filtering by default. Examples:\n- id eq '3fa85f64-5717-4562-b3fc-2c963f66afa6'\n- contains(tolower(name), 'mycomputer')\n- contains(tolower(operatingSystem), 'windows;10.0.26200.0')\n- contains(tolower(application), 'cyvetor;2025.3.1.0')\n- environmentType eq 'server'\n- environmentType eq 'client'\n- owner/email eq 'user@example.com' (note: filter uses owner/* even though field selectors use user/*)")]
    string? Filter = null,
    [property: Description("Whose data to include. Defaults to currentUser. currentUser - only data for the current user. allUsers - data for all users the current user is authorized to see. selectedUsers - only data for the user IDs listed in userIds.")]
    UserFilterScopeModel UserScope = UserFilterScopeModel.CurrentUser,
    [property: Description("User IDs to include. Use only when scope is selectedUsers, must include at least one ID.")]
    int[]? UserIds = null)
{
    /// <summary>
    /// UserScope.CreateUserFilter merges the scope and the IDs into one user filter value, so the
    /// mediator request never receives them separately.
    /// </summary>
    public GetEnvironmentsForMcpRequest CreateMediatorRequest() => new(Fields, Filter, UserScope.CreateUserFilter(UserIds));
}
