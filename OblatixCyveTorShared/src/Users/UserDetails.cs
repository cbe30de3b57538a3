/*
 * A name and e-mail address for a user; either may be unknown.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record UserDetails(string? Name, string? Email);
