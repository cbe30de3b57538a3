namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// A line of an invoice: quantity times rate, with the taxes laid on it.
/// </summary>
public record InvoiceItem(string? Name, decimal Quantity, decimal Rate, string? Notes, InvoiceTax[]? Taxes);
