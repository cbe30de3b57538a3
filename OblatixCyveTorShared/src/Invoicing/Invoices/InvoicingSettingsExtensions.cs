/*
 * Reads and writes the invoicing settings through the global app settings. Each getter and setter
 * pair uses one key, so a value written by the setter is read back by the getter.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Invoicing.Invoices;

/// <summary>
/// The invoicing settings: the taxes (invoicing.taxes), the defaults of new invoices
/// (invoicing.defaults), the label overrides (invoicing.translations) and the logo (invoicing.logo).
/// </summary>
public static class InvoicingSettingsExtensions
{
    /// <summary>
    /// A missing taxes setting reads as an empty array, while the other getters return null when
    /// nothing is stored.
    /// </summary>
    public static InvoiceTax[] GetInvoiceTaxes(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<InvoiceTax[]?>("invoicing.taxes") ?? [];

    public static void SetInvoicingTaxes(this IGlobalAppSettingsUpdater updater, InvoiceTax[] taxes) => updater.Update("invoicing.taxes", taxes);

    public static InvoicingDefaults? GetInvoicingSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<InvoicingDefaults?>("invoicing.defaults");

    public static void SetInvoicingSettings(this IGlobalAppSettingsUpdater updater, InvoicingDefaults? settings) => updater.Update("invoicing.defaults", settings);

    public static InvoiceTranslations? GetInvoiceTranslations(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<InvoiceTranslations?>("invoicing.translations");

    public static void SetInvoiceTranslations(this IGlobalAppSettingsUpdater updater, InvoiceTranslations? translations) => updater.Update("invoicing.translations", translations);

    /// <summary>
    /// The logo is kept whole, with its file name and bytes, in the settings value.
    /// </summary>
    public static InvoiceLogo? GetInvoicingLogo(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<InvoiceLogo?>("invoicing.logo");

    public static void SetInvoicingLogo(this IGlobalAppSettingsUpdater updater, InvoiceLogo? logo) => updater.Update("invoicing.logo", logo);
}
