/*
 * Stores invoices in the document database under the type "Invoice", keyed by the invoice id as
 * text, and gives new invoices an id while holding a lock.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// The invoices, as "Invoice" documents by id.
/// </summary>
public class InvoiceDatabase(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "Invoice";
    /// <summary>
    /// Lets only one save at a time pick a new id, so two concurrent new invoices in this instance
    /// cannot read the same highest id.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public Task<Invoice?> GetAsync(int id, CancellationToken cancellationToken) => documentDatabase.GetAsync<Invoice>(DocumentType, id.ToString(), cancellationToken);

    public Task<Invoice[]> GetAllAsync(CancellationToken cancellationToken) => documentDatabase.GetAllAsync<Invoice>(DocumentType, cancellationToken);

    /// <summary>
    /// A new invoice (Id 0) gets the next free id.
    /// </summary>
    public async Task<Invoice> SaveAsync(Invoice invoice, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A new id is the highest stored id plus one: ids 1 and 3 give 4, and no invoices give
            // 0 + 1 = 1. A nonzero id is saved as is and replaces that document.
            var saved = invoice.Id == 0 ? invoice with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(i => i.Id).DefaultIfEmpty().Max() + 1 } : invoice;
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
