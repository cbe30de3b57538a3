/*
 * Stores leave types as documents keyed by their id as text. Configure seeds the annual leave type
 * with id 1 when it is absent. Reads come back sorted by id, and SaveAsync numbers new types.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leave types, as "LeaveType" documents; annual leave, the special type, is there from the
/// start.
/// </summary>
public class LeaveTypeDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string DocumentType = "LeaveType";
    private static readonly LeaveType AnnualLeave = new(1, "Annual leave", "#4CAF50", SpecialLeaveType.AnnualLeave, "leave.annualLeave");
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public void Configure()
    {
        // Blocks on the database calls. An existing id 1 document is left untouched, so edits to
        // it survive restarts.
        if (documentDatabase.GetAsync<LeaveType>(DocumentType, AnnualLeave.Id.ToString(), CancellationToken.None).GetAwaiter().GetResult() == null)
        {
            documentDatabase.SaveAsync(DocumentType, AnnualLeave.Id.ToString(), AnnualLeave, CancellationToken.None).GetAwaiter().GetResult();
        }
    }

    public async Task<LeaveType[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return (await documentDatabase.GetAllAsync<LeaveType>(DocumentType, cancellationToken).ConfigureAwait(false)).OrderBy(t => t.Id).ToArray();
    }

    public Task<LeaveType?> GetAsync(int id, CancellationToken cancellationToken) => documentDatabase.GetAsync<LeaveType>(DocumentType, id.ToString(), cancellationToken);

    /// <summary>
    /// A new type (id 0) gets the next free id.
    /// </summary>
    public async Task<LeaveType> SaveAsync(LeaveType leaveType, CancellationToken cancellationToken)
    {
        // The lock makes saves run one at a time, so two new types cannot read the same maximum
        // and share an id.
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Id 0 means a new type. With ids 1 and 4 stored, the new type gets 5; any other id
            // overwrites that document.
            var saved = leaveType.Id == 0 ? leaveType with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Max(t => t.Id) + 1 } : leaveType;
            await documentDatabase.SaveAsync(DocumentType, saved.Id.ToString(), saved, cancellationToken).ConfigureAwait(false);
            return saved;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken) => documentDatabase.DeleteAsync(DocumentType, id.ToString(), cancellationToken);
}
