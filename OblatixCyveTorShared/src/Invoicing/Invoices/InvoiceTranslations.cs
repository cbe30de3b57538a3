namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// The invoice labels set in place of the translated ones: translation key (such as
/// "invoice.dueDate") to text.
/// </summary>
public class InvoiceTranslations : Dictionary<string, string>;
