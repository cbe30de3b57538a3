using System.Globalization;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Invoicing;

/// <summary>
/// What an invoice's PDF shows, as text: the labels (translation keys "invoice.*"), the dates in the
/// display date format, the amounts with the display decimal separator and the currency sign, the
/// item rows and the totals (the subtotal, the discount, each tax on the items, the total, what was
/// paid and the balance due); and the logo.
/// </summary>
public class InvoicePdfViewModel
{
    public InvoicePdfViewModel(Invoice invoice, InvoiceLogo? logo, IReadOnlyDictionary<string, string> mapper, string decimalSeparator, string dateFormat)
    {
        string Label(string key) => mapper.GetValueOrDefault("invoice." + key) ?? key;
        string Number(decimal value, string format) => value.ToString(format, CultureInfo.InvariantCulture).Replace(".", decimalSeparator);
        string Money(decimal value) => invoice.Currency == null ? Number(value, "0.00")
            : invoice.CurrencySignPositionRight ? $"{Number(value, "0.00")} {invoice.Currency.Symbol}" : invoice.Currency.Symbol + Number(value, "0.00");
        string Date(DateTime date) => date.ToString(dateFormat, CultureInfo.InvariantCulture);

        var items = invoice.Items ?? [];
        var subtotal = items.Sum(i => i.Quantity * i.Rate);
        var taxes = items.SelectMany(i => (i.Taxes ?? []).Select(t => (t.Name, t.Rate, Amount: i.Quantity * i.Rate * t.Rate / 100)))
            .GroupBy(t => (t.Name, t.Rate), t => t.Amount)
            .Select(g => (Label: $"{g.Key.Name} ({Number(g.Key.Rate, "0.##")}%)", Amount: g.Sum()))
            .ToArray();
        var total = subtotal - (invoice.Discount ?? 0) + taxes.Sum(t => t.Amount);

        Title = Label("invoice");
        InvoiceNumber = invoice.InvoiceNumber;
        Logo = logo?.FileContents;
        Details = [(Label("invoiceNumber"), invoice.InvoiceNumber), (Label("date"), Date(invoice.InvoiceDate)), (Label("dueDate"), Date(invoice.DueDate)),
            .. string.IsNullOrEmpty(invoice.Reference) ? [] : new[] { (Label("reference"), invoice.Reference) }];
        From = (Label("from"), invoice.From ?? "");
        BillTo = (Label("billTo"), string.Join("\n", new[] { invoice.Client?.Name, invoice.Client?.Address }.Where(s => !string.IsNullOrEmpty(s))));
        ItemHeaders = [Label("item"), Label("quantity"), Label("rate"), Label("amount")];
        Items = items.Select(i => new[] { string.IsNullOrEmpty(i.Notes) ? i.Name ?? "" : $"{i.Name}\n{i.Notes}", Number(i.Quantity, "0.##"), Money(i.Rate), Money(i.Quantity * i.Rate) }).ToArray();
        Totals = [(Label("subtotal"), Money(subtotal)),
            .. invoice.Discount is { } discount ? new[] { (Label("discount"), Money(-discount)) } : [],
            .. taxes.Select(t => (t.Label, Money(t.Amount))),
            (Label("total"), Money(total)),
            .. invoice.Payments is { } payments ? new[] { (Label("paid"), Money(-payments)) } : [],
            (Label("balanceDue"), Money(total - (invoice.Payments ?? 0)))];
        Notes = (Label("notes"), invoice.Notes ?? "");
    }

    public string Title { get; }

    public string InvoiceNumber { get; }

    public byte[]? Logo { get; }

    public (string Label, string Value)[] Details { get; }

    public (string Label, string Text) From { get; }

    public (string Label, string Text) BillTo { get; }

    public string[] ItemHeaders { get; }

    /// <summary>
    /// Each item's cells: the name (and its notes on the next line), quantity, rate and amount.
    /// </summary>
    public string[][] Items { get; }

    /// <summary>
    /// The totals' rows, the balance due last.
    /// </summary>
    public (string Label, string Value)[] Totals { get; }

    public (string Label, string Text) Notes { get; }
}
