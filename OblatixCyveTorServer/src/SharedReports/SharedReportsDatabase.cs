/*
 * Stores SharedReport objects as documents of a single type in DocumentDatabase, keyed by their id
 * as a string. The lookups by owner and by hash load every shared report and filter it in memory.
 * Saving assigns new ids under a lock, so two saves through this instance do not pick the same new
 * id.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.SharedReports;

/// <summary>
/// The shared reports ("SharedReport" documents by id); a new one gets the next free id.
/// </summary>
public class SharedReportsDatabase(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "SharedReport";

    /// <summary>
    /// Serializes SaveSharedReportAsync within this instance, so reading the highest id and saving
    /// under the next one happen as a single step.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public Task<SharedReport[]> GetSharedReportsAsync(CancellationToken cancellationToken) => documentDatabase.GetAllAsync<SharedReport>(DocumentType, cancellationToken);

    public async Task<SharedReport[]> GetSharedReportByOwnerAsync(string ownerId, CancellationToken cancellationToken)
    {
        return (await GetSharedReportsAsync(cancellationToken).ConfigureAwait(false)).Where(r => r.OwnerId == ownerId).ToArray();
    }

    public Task<SharedReport?> GetSharedReportAsync(int id, CancellationToken cancellationToken) => documentDatabase.GetAsync<SharedReport>(DocumentType, id.ToString(), cancellationToken);

    /// <summary>
    /// The report shared under that hash, none for another.
    /// </summary>
    public async Task<SharedReport?> GetSharedReportByHashAsync(string hash, CancellationToken cancellationToken)
    {
        // Compares hashes exactly and case-sensitively; if hashes repeat, the first match wins.
        return (await GetSharedReportsAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(r => r.Hash == hash);
    }

    /// <summary>
    /// Nothing is stored for null.
    /// </summary>
    public async Task SaveSharedReportAsync(SharedReport? sharedReport, CancellationToken cancellationToken)
    {
        if (sharedReport == null)
        {
            return;
        }

        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // An id of 0 marks a report not yet stored; a nonzero id overwrites the document
            // stored under that id.
            if (sharedReport.Id == 0)
            {
                // The next id is the highest stored id plus one: stored ids 1 and 4 give 5, and
                // DefaultIfEmpty makes an empty store give 1.
                sharedReport.Id = (await GetSharedReportsAsync(cancellationToken).ConfigureAwait(false)).Select(r => r.Id).DefaultIfEmpty().Max() + 1;
            }

            await documentDatabase.SaveAsync(DocumentType, sharedReport.Id.ToString(), sharedReport, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally, so a failed save or a cancelled read does not block later
            // saves.
            _saveLock.Release();
        }
    }

    public Task DeleteSharedReportAsync(int id, CancellationToken cancellationToken) => documentDatabase.DeleteAsync(DocumentType, id.ToString(), cancellationToken);
}
