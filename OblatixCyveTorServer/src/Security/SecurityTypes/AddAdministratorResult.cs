/*
 * Whether making an account an administrator worked.
 */
namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

public enum AddAdministratorResult
{
    Ok,
    Failed
}
