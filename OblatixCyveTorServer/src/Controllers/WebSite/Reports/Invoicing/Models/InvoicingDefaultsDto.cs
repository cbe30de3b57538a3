/*
 * Converts stored invoicing defaults to the shape the page exchanges, and a sent currency back to
 * a Currency. Stored defaults with no currency give a DTO whose Currency is null.
 */
using Oblatix.CyveTor.Shared.Invoicing.Invoices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Invoicing.Models;

/// <summary>
/// The invoicing defaults as the page reads and sends them.
/// </summary>
public record InvoicingDefaultsDto(decimal DefaultRate, bool CurrencySignPositionRight, InvoicingCurrencyDto? Currency);

public record InvoicingCurrencyDto(string Code, string Symbol, string Name)
{
    /// <summary>
    /// Builds the shared Currency from the same code, symbol and name fields that CreateDto fills.
    /// </summary>
    public Currency CreateCurrency() => new(Code, Symbol, Name);
}

public static class InvoicingDefaultsExtensions
{
    public static InvoicingDefaultsDto CreateDto(this InvoicingDefaults defaults) =>
        new(defaults.DefaultRate, defaults.CurrencySignPositionRight, defaults.Currency == null ? null : new InvoicingCurrencyDto(defaults.Currency.Code, defaults.Currency.Symbol, defaults.Currency.Name));
}
