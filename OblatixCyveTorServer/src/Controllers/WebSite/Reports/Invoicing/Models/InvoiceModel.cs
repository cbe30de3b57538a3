using Oblatix.CyveTor.Shared.Invoicing.Invoices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Invoicing.Models;

/// <summary>
/// An invoice as the page sends it; no Id for a new one.
/// </summary>
public record InvoiceModel(int? Id, InvoiceClientModel? Client, Currency? Currency, bool CurrencySignPositionRight, string? From, string InvoiceNumber,
    DateTime InvoiceDate, DateTime DueDate, InvoiceItemModel[]? Items, string? Reference, decimal? Discount, string? Notes, decimal? Payments);

public record InvoiceClientModel(string? Id, string? Name, string? Address);

public record InvoiceItemModel(string? Name, decimal Quantity, decimal Rate, string? Notes, InvoiceTax[]? Taxes);
