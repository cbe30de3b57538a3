/*
 * Stores timesheets as documents keyed by their id as a string. A listing reads every document,
 * keeps the owner's and sorts them by id. Saves run one at a time, because the new id and the
 * timestamp are computed from all stored timesheets.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Timesheets;

/// <summary>
/// The saved timesheets, as "Timesheet" documents by id.
/// </summary>
public class TimesheetDatabase(DocumentDatabase documentDatabase, TimeProvider timeProvider) : ITimesheetDatabase
{
    private const string DocumentType = "Timesheet";
    /// <summary>
    /// A per-instance lock: saves are serialized only among callers that share this instance.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public async Task<Timesheet[]> GetAllByOwnerIdAsync(int ownerId, CancellationToken cancellationToken) =>
        (await documentDatabase.GetAllAsync<Timesheet>(DocumentType, cancellationToken).ConfigureAwait(false)).Where(t => t.OwnerId == ownerId).OrderBy(t => t.TimesheetId).ToArray();

    /// <summary>
    /// A new timesheet (id 0) gets the next free id; the saved one a new timestamp and update time.
    /// </summary>
    public async Task<Timesheet> SaveAsync(Timesheet timesheet, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var all = await documentDatabase.GetAllAsync<Timesheet>(DocumentType, cancellationToken).ConfigureAwait(false);
            var saved = timesheet with
            {
                TimesheetId = timesheet.TimesheetId == 0 ? all.Select(t => t.TimesheetId).DefaultIfEmpty().Max() + 1 : timesheet.TimesheetId,
                Timestamp = all.Where(t => t.TimesheetId == timesheet.TimesheetId).Select(t => t.Timestamp).DefaultIfEmpty().Max() + 1,
                UpdatedUtcTime = timeProvider.GetUtcNow().UtcDateTime
            };
            // Saved under its id, so saving an existing id replaces that document.
            await documentDatabase.SaveAsync(DocumentType, saved.TimesheetId.ToString(), saved, cancellationToken).ConfigureAwait(false);
            return saved;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    /// <summary>
    /// Deletes the timesheet when the owner's; nothing else.
    /// </summary>
    public async Task DeleteAsync(int timesheetId, int ownerId, CancellationToken cancellationToken)
    {
        // A missing document gives null, which never equals ownerId, so nothing is deleted and no
        // error is raised.
        if ((await documentDatabase.GetAsync<Timesheet>(DocumentType, timesheetId.ToString(), cancellationToken).ConfigureAwait(false))?.OwnerId == ownerId)
        {
            await documentDatabase.DeleteAsync(DocumentType, timesheetId.ToString(), cancellationToken).ConfigureAwait(false);
        }
    }
}
