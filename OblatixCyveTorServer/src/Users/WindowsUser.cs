/*
 * Represents a Windows account as a user source, keyed by its security identifier and carrying its
 * account name. Details such as the display name are fetched on demand through an optional
 * callback. The callback receives the SID and a token that cancels on caller request or after a
 * timeout.
 */
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    private readonly Func<string, CancellationToken, Task<UserDetails?>>? _getUserDetailsBySidAsync;

    public string UserType => "Windows";
    public string UserKey { get; }
    public string Username { get; }

    public WindowsUser(
        string securityId, string username,
        Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
    }

    public static WindowsUser Create(
        WindowsIdentity windowsIdentity,
        Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity == null)
            throw new ArgumentNullException(nameof(windowsIdentity));

        // WindowsIdentity.User is null for anonymous identities, which have no SID to serve as the
        // key.
        if (windowsIdentity.User == null)
            throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));

        return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Without a callback no details can be loaded, so null is returned.
        if (_getUserDetailsBySidAsync == null)
            return null;

        using var combinedCancellationTokenSource =
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source cancels when the caller's token does or when the timeout elapses,
        // whichever comes first. Disposing it on return releases its timer.
        combinedCancellationTokenSource.CancelAfter(timeout);

        return await _getUserDetailsBySidAsync(UserKey, combinedCancellationTokenSource.Token);
    }
}
