/*
 * Stores teams as documents of type "Team", keyed by their id as text. Reads return teams sorted
 * by id, and a new team gets the next id. Saves run one at a time under a semaphore, so two new
 * teams cannot take the same id; reads and deletes take no lock.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// The teams, as "Team" documents.
/// </summary>
public class TeamDatabase
{
    private const string DocumentType = "Team";

    private readonly DocumentDatabase _documentDatabase;
    /// <summary>
    /// Count 1 lets only one SaveAsync run its read-max-then-save steps at a time.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public TeamDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var teams = await _documentDatabase.GetAllAsync<Team>(DocumentType, cancellationToken).ConfigureAwait(false);
        return teams.OrderBy(t => t.TeamId).ToArray();
    }

    public Task<Team?> GetAsync(int teamId, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<Team>(DocumentType, teamId.ToString(), cancellationToken);
    }

    /// <summary>
    /// Stores the team; a TeamId of 0 gets the next free id. Returns the stored team.
    /// </summary>
    public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (team.TeamId == 0)
            {
                var teams = await GetAllAsync(cancellationToken).ConfigureAwait(false);
                // The new id is the highest stored id plus one. With no teams, DefaultIfEmpty
                // gives 0, so the first team gets 1. Ids below the maximum that deletes free up
                // are not reused: stored teams 1 and 3 give 4.
                team = team with { TeamId = teams.Select(t => t.TeamId).DefaultIfEmpty().Max() + 1 };
            }

            await _documentDatabase.SaveAsync(DocumentType, team.TeamId.ToString(), team, cancellationToken).ConfigureAwait(false);
            return team;
        }
        finally
        {
            // Released in finally so that a failed read or save does not block later saves.
            _saveLock.Release();
        }
    }

    public Task DeleteAsync(int teamId, CancellationToken cancellationToken)
    {
        return _documentDatabase.DeleteAsync(DocumentType, teamId.ToString(), cancellationToken);
    }
}
