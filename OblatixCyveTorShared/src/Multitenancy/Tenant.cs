namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// The tenant of the current context: one user, or null for the whole server.
/// </summary>
public record Tenant(int? UserId);
