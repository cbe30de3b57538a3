namespace Oblatix.CyveTor.Shared.Identity;

/// <summary>
/// Who a thing (such as a timeline) belongs to.
/// </summary>
public record UserIdentity(int UserId);
