namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The state of an account, as ServerUser.ActiveStatus holds it.
/// </summary>
public enum ServerUserStatus
{
    Active = ServerUser.EActiveStatus.Active,
    Disabled = 1,
    Archived = ServerUser.EActiveStatus.Archived
}
