/*
 * These tests cover the invoice API end to end, through signed-in clients of the shared server.
 * They cover saving, cloning, listing and deleting invoices, and currencies, taxes and invoice
 * defaults. They also cover label overrides, with and without multitenancy, PDF output and the
 * logo. PDF answers come as JSON arrays of byte values; the helpers at the end turn them back into
 * a PdfSharpCore document. Because the server is shared, each test leaves state as it found it, or
 * looks only at what it created.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.AppSettings;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class InvoiceTests(ServerFixture server)
{
    /// <summary>
    /// A full invoice with one taxed item of 10 at 80.5, a discount and a payment. It is reused for
    /// saving and for PDF output.
    /// </summary>
    private static readonly object Invoice = new
    {
        client = new { id = "c1", name = "Acme Ltd", address = "1 Road\nTallinn" },
        currency = new { code = "EUR", symbol = "€", name = "Euro" },
        currencySignPositionRight = true,
        from = "Oddny Consulting",
        invoiceNumber = "T-1",
        invoiceDate = "2026-03-01",
        dueDate = "2026-03-15",
        items = new[] { new { name = "Consulting", quantity = 10, rate = 80.5, taxes = new[] { new { id = "vat", name = "VAT", rate = 22 } } } },
        discount = 50,
        payments = 100
    };

    [Fact]
    public async Task InvoicesAreSavedUpdatedClonedAndDeletedByInvoicingConfiguratorsOnly()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // Saving an invoice without an id answers the new invoice's id.
        var id = await (await admin.PostAsJsonAsync("ui-api/invoices/save", Invoice)).Content.ReadFromJsonAsync<int>();
        var saved = JsonNode.Parse(await admin.GetStringAsync($"ui-api/invoices?id={id}"))!;
        // The stored rate comes back as 80.5 exactly when read as decimal.
        Assert.Equal(("T-1", "Acme Ltd", 80.5m), (saved["invoiceNumber"]!.GetValue<string>(), saved["client"]!["name"]!.GetValue<string>(), saved["items"]![0]!["rate"]!.GetValue<decimal>()));

        // Cloning takes form fields: the id to copy and the new invoice number.
        Assert.Equal(HttpStatusCode.OK, (await PostFormAsync(admin, "clone", ("id", id.ToString()), ("name", "T-2"))).StatusCode);
        // Cloning an id that doesn't exist answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostFormAsync(admin, "clone", ("id", "987654"), ("name", "T-3"))).StatusCode);
        var clone = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/getLastInvoice"))!;
        // The clone is expected to have the next id, which holds only if nothing else saves an
        // invoice in between.
        Assert.Equal((id + 1, "T-2", "Acme Ltd"), (clone["id"]!.GetValue<int>(), clone["invoiceNumber"]!.GetValue<string>(), clone["client"]!["name"]!.GetValue<string>()));
        // Saving with an existing id updates that invoice and answers the same id.
        Assert.Equal(id + 1, await (await admin.PostAsJsonAsync("ui-api/invoices/save", new { id = id + 1, invoiceNumber = "T-2b", invoiceDate = "2026-04-01", dueDate = "2026-04-15" })).Content.ReadFromJsonAsync<int>());
        var all = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/all"))!.AsArray().Select(i => (Id: i!["id"]!.GetValue<int>(), Number: i["invoiceNumber"]!.GetValue<string>()));
        // The list is newest first. Only this test's ids are compared, because other tests add
        // invoices too.
        Assert.Equal([(id + 1, "T-2b"), (id, "T-1")], all.Where(i => i.Id >= id));

        await PostFormAsync(admin, "delete", ("id", (id + 1).ToString()));
        // Asking for a deleted invoice answers 204 with no body.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync($"ui-api/invoices?id={id + 1}")).StatusCode);

        await server.CreateUserAsync("oddny", password: "Oddny-Pass-1357");
        using var oddny = await server.SignInAsync("oddny", "Oddny-Pass-1357");
        // A user without invoicing rights is refused the full list.
        Assert.Equal(HttpStatusCode.Forbidden, (await oddny.GetAsync("ui-api/invoices/all")).StatusCode);
        // The same user gets 204 for the last invoice, not 403.
        Assert.Equal(HttpStatusCode.NoContent, (await oddny.GetAsync("ui-api/invoices/getLastInvoice")).StatusCode);
    }

    [Fact]
    public async Task CurrenciesTaxesAndDefaultsAreServedAndStored()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var currencies = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/getCurrencies"))!.AsArray();
        Assert.Contains(currencies, c => c!["code"]!.GetValue<string>() == "EUR" && c["symbol"]!.GetValue<string>() == "€");

        // The first tax has no id and the second brings its own.
        await admin.PostAsJsonAsync("ui-api/invoices/saveTaxes", new object[] { new { name = "VAT", rate = 22 }, new { id = "local", name = "Local", rate = 1.5 } });
        var taxes = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/getTaxes"))!.AsArray();
        Assert.Equal(["VAT", "Local"], taxes.Select(t => t!["name"]!.GetValue<string>()));
        // A tax saved without an id is given a GUID, while a given id is kept.
        Assert.True(Guid.TryParse(taxes[0]!["id"]!.GetValue<string>(), out _));
        Assert.Equal("local", taxes[1]!["id"]!.GetValue<string>());

        await admin.PostAsJsonAsync("ui-api/invoices/saveSettings", new { defaultRate = 75, currencySignPositionRight = true, currency = new { code = "SEK", symbol = "kr", name = "Swedish Krona" } });
        var settings = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/getSettings"))!;
        Assert.Equal((75m, true, "SEK"), (settings["defaultRate"]!.GetValue<decimal>(), settings["currencySignPositionRight"]!.GetValue<bool>(), settings["currency"]!["code"]!.GetValue<string>()));
    }

    [Fact]
    public async Task InvoiceLabelOverridesReachThePdfButNotTheTranslationsFile()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        try
        {
            // The override replaces the "Invoice" label used on invoices.
            await admin.PostAsJsonAsync("ui-api/invoices/saveInvoiceTranslations", new Dictionary<string, string> { ["invoice.invoice"] = "Arve" });
            var file = JsonNode.Parse(await admin.GetStringAsync("ui-api/invoices/translationsFileWithoutInvoiceTranslations"))!;
            // The translations file still shows the default label, so overrides are kept apart
            // from it.
            Assert.Equal("Invoice", file["invoice.invoice"]!.GetValue<string>());
            // The PDF title is the label followed by the invoice number.
            Assert.Equal("Arve T-1", (await PdfAsync(await admin.PostAsJsonAsync("ui-api/invoices/toPdfFromValues", Invoice))).Info.Title);

            // Under multitenancy the labels are the tenant's.
            await SetMultitenancyAsync(true);
            // With multitenancy on, this override is stored for the tenant and replaces the
            // earlier one in the PDF.
            await admin.PostAsJsonAsync("ui-api/invoices/saveInvoiceTranslations", new Dictionary<string, string> { ["invoice.invoice"] = "Faktura" });
            Assert.Equal("Faktura T-1", (await PdfAsync(await admin.PostAsJsonAsync("ui-api/invoices/toPdfFromValues", Invoice))).Info.Title);
        }
        finally
        {
            // Posting null clears the overrides. It is done once under multitenancy and once
            // after, so both the tenant's and the global labels are cleared.
            await admin.PostAsync("ui-api/invoices/saveInvoiceTranslations", new StringContent("null", MediaTypeHeaderValue.Parse("application/json")));
            await SetMultitenancyAsync(false);
            await admin.PostAsync("ui-api/invoices/saveInvoiceTranslations", new StringContent("null", MediaTypeHeaderValue.Parse("application/json")));
        }
    }

    private async Task SetMultitenancyAsync(bool enabled)
    {
        // Settings changes take effect only after CommitAsync, and the updater is disposed
        // afterwards.
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("multitenancy.enabled", enabled);
        await updater.CommitAsync();
    }

    [Fact]
    public async Task SavedInvoicesAndPostedValuesBecomePdfFiles()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var id = await (await admin.PostAsJsonAsync("ui-api/invoices/save", Invoice)).Content.ReadFromJsonAsync<int>();

        var response = await admin.PostAsync($"ui-api/invoices/toPdf?id={id}", null);
        // The file name is "Invoice" followed by the invoice number.
        Assert.Equal("InvoiceT-1.pdf", response.Content.Headers.ContentDisposition!.FileName);
        var pdf = await PdfAsync(response);
        Assert.Equal((1, "Invoice T-1"), (pdf.PageCount, pdf.Info.Title));

        var items = Enumerable.Range(1, 80).Select(i => new { name = $"Item {i}", quantity = 1, rate = i });
        // Eighty items don't fit on one page, so the PDF must run to more than one.
        Assert.True((await PdfAsync(await admin.PostAsJsonAsync("ui-api/invoices/toPdfFromValues", new { invoiceNumber = "Long", invoiceDate = "2026-03-01", dueDate = "2026-03-15", items }))).PageCount > 1);
    }

    [Fact]
    public async Task TheLogoIsUploadedServedDrawnAndDeleted()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // A small PNG image given inline as Base64.
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg==");
        // The upload is sent as the multipart field "file".
        using var upload = new MultipartFormDataContent { { new ByteArrayContent(png), "file", "logo.png" } };
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("ui-api/invoices/saveLogo", upload)).StatusCode);
        try
        {
            Assert.Equal("true", await admin.GetStringAsync("ui-api/invoices/logoExists"));
            var logo = await admin.GetAsync("ui-api/invoices/getLogo");
            Assert.Equal("image/png", logo.Content.Headers.ContentType!.MediaType);
            // The served logo is byte for byte the uploaded file.
            Assert.Equal(png, await logo.Content.ReadAsByteArrayAsync());
            var pdf = await admin.PostAsJsonAsync("ui-api/invoices/toPdfFromValues", Invoice);
            // Latin-1 maps each byte to one character, so the PDF's text markers can be searched
            // in a string. An image object means the logo was drawn.
            Assert.Contains("/Subtype /Image", System.Text.Encoding.Latin1.GetString(Bytes(await pdf.Content.ReadAsStringAsync())));
        }
        finally
        {
            // The logo is deleted in the finally block so other tests' PDFs don't contain it.
            await admin.PostAsync("ui-api/invoices/deleteLogo", null);
        }

        Assert.Equal("false", await admin.GetStringAsync("ui-api/invoices/logoExists"));
        // With no logo, getLogo answers an empty body instead of an error.
        Assert.Empty(await admin.GetByteArrayAsync("ui-api/invoices/getLogo"));
    }

    private static Task<HttpResponseMessage> PostFormAsync(HttpClient client, string action, params (string Name, string Value)[] fields) =>
        client.PostAsync($"ui-api/invoices/{action}", new FormUrlEncodedContent(fields.ToDictionary(f => f.Name, f => f.Value)));

    /// <summary>
    /// The PDF of an answer, which is a JSON array of the file's bytes as decimal strings.
    /// </summary>
    private static async Task<PdfSharpCore.Pdf.PdfDocument> PdfAsync(HttpResponseMessage response)
    {
        // Checks the status first, so a failed answer shows up as such and not as a parse error.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return PdfReader.Open(new MemoryStream(Bytes(await response.Content.ReadAsStringAsync())), PdfDocumentOpenMode.ReadOnly);
    }

    /// <summary>
    /// Each element is a decimal string for one byte, from "0" to "255". Anything else makes
    /// byte.Parse throw.
    /// </summary>
    private static byte[] Bytes(string json) => JsonNode.Parse(json)!.AsArray().Select(b => byte.Parse(b!.GetValue<string>())).ToArray();
}
