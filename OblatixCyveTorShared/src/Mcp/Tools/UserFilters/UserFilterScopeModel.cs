namespace Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

/// <summary>
/// Whose data a tool reads.
/// </summary>
public enum UserFilterScopeModel
{
    CurrentUser,
    AllUsers,
    SelectedUsers
}

public static class UserFilterScopeModelExtensions
{
    public static UserFilter CreateUserFilter(this UserFilterScopeModel scope, int[]? userIds) => new(scope, userIds);
}
