using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Users.Filtering;

/// <summary>
/// Turns a tool's user filter into a test of user ids; no filter means the current user only.
/// </summary>
public static class UserFilterPredicate
{
    public static Func<int, bool> Build(UserFilter? filter, IUserAccessor userAccessor)
    {
        switch (filter?.Scope ?? UserFilterScopeModel.CurrentUser)
        {
            case UserFilterScopeModel.AllUsers:
                return _ => true;
            case UserFilterScopeModel.SelectedUsers:
                if (filter!.UserIds is not { Length: > 0 } ids)
                {
                    throw new ArgumentException("userIds must list at least one user id when userScope is SelectedUsers.");
                }

                var selected = ids.ToHashSet();
                return selected.Contains;
            default:
                var currentUserId = userAccessor.User.UserId;
                return id => id == currentUserId;
        }
    }
}
