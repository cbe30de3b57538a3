/*
 * Keeps the latest stopwatch state per user and environment in a thread-safe dictionary,
 * overwriting on each Set and evicting entries older than an hour whenever states are read.
 */
using System.Collections.Concurrent;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStateContainer
{
    private readonly ConcurrentDictionary<ClientStateKey, ClientState> _clientStates
        = new ConcurrentDictionary<ClientStateKey, ClientState>();

    public void Set(int userId, SystemEnvironment environment, StopwatchStateResource stopwatchState)
    {
        var key = new ClientStateKey(userId, environment.EnvironmentId);
        var clientState = new ClientState(userId, environment, stopwatchState, DateTime.UtcNow);

        // Last write wins, and the timestamp is taken now, so each Set restarts that entry's hour.
        _clientStates[key] = clientState;
    }

    public void Clear()
    {
        _clientStates.Clear();
    }

    public IEnumerable<ClientState> GetAll()
    {
        RemoveOld();

        return _clientStates.Values;
    }

    public ClientState? Get(int ownerId, string environmentId)
    {
        RemoveOld();

        return ((IReadOnlyDictionary<ClientStateKey, ClientState>)_clientStates).GetValueOrDefault(new ClientStateKey(ownerId, environmentId));
    }

    private void RemoveOld()
    {
        var currentUtcTime = DateTime.UtcNow;

        // The test is strictly greater than one hour: an entry exactly an hour old stays, while
        // one 61 minutes old is removed.
        _clientStates.RemoveRange(_clientStates.Where(
            ct => currentUtcTime - ct.Value.UpdatedUtcTime > TimeSpan.FromHours(1)));
    }
}
