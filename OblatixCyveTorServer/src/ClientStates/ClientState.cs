/*
 * Immutable snapshot of one user's stopwatch state in one environment, stamped with the UTC time
 * it was recorded; only the constructor sets the properties.
 */
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientState
{
    public ClientState(int userId, SystemEnvironment environment, StopwatchStateResource stopwatchState, DateTime updatedUtcTime)
    {
        UserId = userId;
        Environment = environment;
        StopwatchState = stopwatchState;
        UpdatedUtcTime = updatedUtcTime;
    }

    public int UserId { get; private set; }

    public SystemEnvironment Environment { get; private set; }

    public StopwatchStateResource StopwatchState { get; private set; }

    /// <summary>
    /// ClientStateContainer uses this time to drop states older than one hour.
    /// </summary>
    public DateTime UpdatedUtcTime { get; private set; }
}
