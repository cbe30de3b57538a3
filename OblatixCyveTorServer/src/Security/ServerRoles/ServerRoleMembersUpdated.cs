namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// Published after the members of a role changed.
/// </summary>
public record ServerRoleMembersUpdated(ResourceRoleKey ResourceRoleKey);
