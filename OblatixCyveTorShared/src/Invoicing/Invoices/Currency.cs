using System.Globalization;

namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// A currency by its ISO code, with its sign and English name.
/// </summary>
public record Currency(string Code, string Symbol, string Name)
{
    /// <summary>
    /// The currencies of the system's regions (those with an ISO code), by code; each with the
    /// shortest of its signs.
    /// </summary>
    public static Currency[] All { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(c => new RegionInfo(c.Name))
        .Where(r => r.ISOCurrencySymbol.All(char.IsAsciiLetterUpper))
        .GroupBy(r => r.ISOCurrencySymbol)
        .Select(g => g.MinBy(r => r.CurrencySymbol.Length)!)
        .Select(r => new Currency(r.ISOCurrencySymbol, r.CurrencySymbol, r.CurrencyEnglishName))
        .OrderBy(c => c.Code)
        .ToArray();
}
