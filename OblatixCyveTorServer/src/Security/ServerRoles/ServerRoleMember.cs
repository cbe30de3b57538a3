namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// A user (MemberId) who has a role on a resource.
/// </summary>
public record ServerRoleMember(int MemberId, ResourceRoleKey ResourceRoleKey);
