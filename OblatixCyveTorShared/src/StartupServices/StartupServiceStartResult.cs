namespace Oblatix.CyveTor.Shared.StartupServices;

/// <summary>
/// Ok, Success, Completed and None all mean the service is done; CriticalError stops the server.
/// </summary>
public enum StartupServiceStartResult
{
    Ok,
    Success = Ok,
    Completed = Ok,
    None = Ok,
    CriticalError
}
