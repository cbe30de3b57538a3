using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Security;

public interface IUserAccessor
{
    /// <summary>
    /// The current user; throws when there is none.
    /// </summary>
    ServerUser User { get; }

    bool HasValue { get; }
}
