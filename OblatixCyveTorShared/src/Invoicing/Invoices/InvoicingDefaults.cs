namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// What a new invoice starts with: the rate of its items, where the currency sign goes, and the
/// currency.
/// </summary>
public record InvoicingDefaults(decimal DefaultRate, bool CurrencySignPositionRight, Currency? Currency);
