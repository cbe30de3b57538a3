namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// A tax that invoice items may carry; Rate is a percentage.
/// </summary>
public record InvoiceTax(string? Id, string Name, decimal Rate);
