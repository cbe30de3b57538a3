namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// The image shown on invoices, with the name it was uploaded under.
/// </summary>
public record InvoiceLogo(string Filename, byte[] FileContents);
