namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// An invoice: who it is for and from, its number, dates and items, and the discount and payments
/// (amounts) that the total is lessened by. A new invoice has Id 0 until it is saved.
/// </summary>
public record Invoice(int Id, InvoiceClient? Client, Currency? Currency, bool CurrencySignPositionRight, string? From, string InvoiceNumber,
    DateTime InvoiceDate, DateTime DueDate, InvoiceItem[]? Items, string? Reference, decimal? Discount, string? Notes, decimal? Payments)
{
    public static Invoice CreateNew(InvoiceClient? client, Currency? currency, bool currencySignPositionRight, string? from, string invoiceNumber,
        DateTime invoiceDate, DateTime dueDate, InvoiceItem[]? items, string? reference, decimal? discount, string? notes, decimal? payments) =>
        new(0, client, currency, currencySignPositionRight, from, invoiceNumber, invoiceDate, dueDate, items, reference, discount, notes, payments);

    /// <summary>
    /// The invoice with these values and its own Id.
    /// </summary>
    public Invoice Update(InvoiceClient? client, Currency? currency, bool currencySignPositionRight, string? from, string invoiceNumber,
        DateTime invoiceDate, DateTime dueDate, InvoiceItem[]? items, string? reference, decimal? discount, string? notes, decimal? payments) =>
        CreateNew(client, currency, currencySignPositionRight, from, invoiceNumber, invoiceDate, dueDate, items, reference, discount, notes, payments) with { Id = Id };
}
