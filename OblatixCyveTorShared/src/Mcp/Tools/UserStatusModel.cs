using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// The state of a user's account as the tools show it.
/// </summary>
public enum UserStatusModel
{
    Active,
    Disabled,
    Archived
}

public static class UserStatusModelExtensions
{
    public static UserStatusModel ToUserStatusModel(this ServerUserStatus status) => status switch
    {
        ServerUserStatus.Disabled => UserStatusModel.Disabled,
        ServerUserStatus.Archived => UserStatusModel.Archived,
        _ => UserStatusModel.Active
    };
}
