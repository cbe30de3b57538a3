namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// Whom an invoice is for.
/// </summary>
public record InvoiceClient(string? Id, string? Name, string? Address);
