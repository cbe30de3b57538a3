namespace Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;

/// <summary>
/// The users a tool reads: the current user, all users it may see, or the listed ones.
/// </summary>
public record UserFilter(UserFilterScopeModel Scope, int[]? UserIds);
