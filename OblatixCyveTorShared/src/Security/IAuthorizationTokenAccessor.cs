namespace Oblatix.CyveTor.Shared.Security;

public interface IAuthorizationTokenAccessor
{
    /// <summary>
    /// The current user's token, or AuthorizationToken.NotSet without one.
    /// </summary>
    AuthorizationToken Token { get; }
}
