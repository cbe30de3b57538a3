/*
 * Whether an HTTP setup is registered, missing or in conflict.
 */
namespace Oblatix.CyveTor.Server.Hosting;

public enum HttpConfigurationState
{
    Registered,
    NotRegistered,
    Conflict
}
