namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

/// <summary>
/// The accounts of one sign-in method (the server's own, or Windows).
/// </summary>
public interface ISecurityService
{
    /// <summary>
    /// Makes the account an administrator, creating it when missing. With updateExisting an
    /// existing account also gets the given password; with writeToConsole the outcome is printed.
    /// </summary>
    Task<AddAdministratorResult> AddAdministratorAsync(string username, string? password, bool updateExisting, bool writeToConsole, CancellationToken cancellationToken);
}
