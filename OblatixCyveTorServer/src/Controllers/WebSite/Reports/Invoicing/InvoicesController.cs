/*
 * An authenticated web API for invoices and invoicing settings. Invoices are read, created,
 * updated, cloned and deleted through the invoice database. Taxes, defaults, invoice translations
 * and the logo are read from a snapshot of the global app settings and written through an updater.
 * When multitenancy is enabled the updater is tenant-scoped; otherwise it is global-scoped. Every
 * action first checks the caller's token for the ConfigureInvoicing operation. The two PDF actions
 * combine an invoice with the settings and a translation mapper, and return the rendered bytes as
 * a string array.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Invoicing;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Invoicing.Models;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Http = Oblatix.CyveTor.Shared.Http;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Invoicing;

/// <summary>
/// The class-level Authorize attribute only requires an authenticated user. The ConfigureInvoicing
/// permission is checked separately inside each action.
/// </summary>
[Route("ui-api/invoices")]
[Authorize]
public class InvoicesController : Controller
    {
        readonly InvoiceDatabase _invoiceDatabase;
        readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Serves the translation file and the PDF translation mapper. It is invalidated after
        /// invoice translations are saved so the next read reflects the change.
        /// </summary>
        readonly TranslationCache _translationCache;
        readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        /// <summary>
        /// Its Enabled flag decides whether settings writes go to the tenant scope or the global
        /// scope.
        /// </summary>
        readonly IMultitenancySettings _multitenancySettings;

        public InvoicesController(InvoiceDatabase invoiceDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor,
			GlobalAppSettings globalAppSettings, TranslationCache translationCache, IMultitenancySettings multitenancySettings)
        {
            _invoiceDatabase = invoiceDatabase;
			_globalAppSettings = globalAppSettings;
            _translationCache = translationCache;
			_multitenancySettings = multitenancySettings;
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

		[HttpGet]
		public async Task<Invoice?> GetInvoice(int? id, CancellationToken cancellationToken)
		{
			// The permission check runs before the null check, so even a request without an id is
			// checked.
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// A missing id returns null without touching the database. ASP.NET Core then answers
			// with 204 No Content.
			if (id == null)
				return null;
			return await _invoiceDatabase.GetAsync(id.Value, cancellationToken);
		}

		[HttpGet]
		[Route("all")]
		public async Task<Invoice[]> GetAll(CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			var invoices = await _invoiceDatabase.GetAllAsync(cancellationToken);
			// Newest invoice date comes first. OrderByDescending is stable, so invoices with the
			// same date keep the order the database returned.
			return invoices.OrderByDescending(x => x.InvoiceDate).ToArray();
		}

		[HttpGet]
		[Route("getLastInvoice")]
		public async Task<Invoice?> GetLastInvoice(CancellationToken cancellationToken)
		{
			// Unlike the other actions, this one does not assert: an unauthorized caller simply
			// gets null.
			if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ConfigureInvoicing))
				return null;
			var invoices = await _invoiceDatabase.GetAllAsync(cancellationToken);
			// Picks the highest Id, not the latest invoice date. On an empty list MaxBy returns
			// null.
			return invoices.MaxBy(x => x.Id);
		}

		[HttpGet]
        [Route("getCurrencies")]
		public Currency[] GetCurrencies()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			return Currency.All;
		}

        [HttpGet]
        [Route("getTaxes")]
		public InvoiceTax[] GetTaxes()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// Reads from a snapshot, so a concurrent settings commit does not affect this
			// response.
			var snap = _globalAppSettings.GetSnapshot();
			return snap.GetInvoiceTaxes();
		}

		[HttpPost]
		[Route("saveTaxes")]
		public async Task SaveTaxes([FromBody] InvoiceTax[] taxes, CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

		using (var updater = (_multitenancySettings.Enabled)
		       ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
		       : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
		{
			// Taxes without an Id get a new GUID string, and existing ids are kept. For example,
			// {Id:null, Name:"VAT", Rate:20} is stored as a new InvoiceTax with a fresh GUID.
			taxes = taxes.Select(t =>
			{
				if (t.Id == null)
					return new InvoiceTax(Guid.NewGuid().ToString(), t.Name, t.Rate);
				return t;
			}).ToArray();
			// The posted array replaces the whole stored tax list, so any tax left out of the
			// request is removed.
			updater.SetInvoicingTaxes(taxes);
			// Commits with CancellationToken.None, so an aborted request cannot interrupt the
			// write once it starts.
			await updater.CommitAsync(CancellationToken.None);
		}
		}

		[HttpGet]
		[Route("getSettings")]
		public InvoicingDefaultsDto? GetSettings()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			var snap = _globalAppSettings.GetSnapshot();
			var settings = snap.GetInvoicingSettings();
			// Null means no invoicing defaults have been stored yet.
			if (settings == null)
				return null;
			return settings.CreateDto();
		}

		[HttpPost]
		[Route("saveSettings")]
		public async Task SaveSettings([FromBody] InvoicingDefaultsDto? settings)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			using (var updater = (_multitenancySettings.Enabled)
			       ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
			       : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
			{
                // A null body stores null defaults. Otherwise the DTO's currency, if present, is
                // converted back to a Currency.
                var invoicingDefaults = settings == null ? null : new InvoicingDefaults(settings.DefaultRate, settings.CurrencySignPositionRight, settings.Currency?.CreateCurrency());
                updater.SetInvoicingSettings(invoicingDefaults);

				await updater.CommitAsync(CancellationToken.None);
			}
		}

		[HttpGet]
		[Route("translationsFileWithoutInvoiceTranslations")]
		public async Task<object> GetTranslationsFile(CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// Passes false where the PDF actions pass true. The cached JSON text is returned
			// verbatim as application/json.
			var translation = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
			return Content(translation.Content, "application/json");
		}

		[HttpPost]
        [Route("saveInvoiceTranslations")]
        public async Task SaveTranslations([FromBody] InvoiceTranslations? translations)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			using (var updater = (_multitenancySettings.Enabled) 
				? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None) 
				: await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
			{
				updater.SetInvoiceTranslations(translations);
				await updater.CommitAsync(CancellationToken.None);
				// Invalidated only after the commit, so the next GetTranslationAsync rebuilds from
				// the updated settings.
				_translationCache.Invalidate();
			}
		}

		[HttpPost]
        [Route("clone")]
        public async Task<IActionResult> Clone(int id, string name, CancellationToken cancellationToken)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			var existing = await _invoiceDatabase.GetAsync(id, CancellationToken.None);
            // Both an unknown source id and a blank name give 400 before anything is written.
            if (existing == null || string.IsNullOrWhiteSpace(name))
                return BadRequest();

            // Each item is copied into a new InvoiceItem, so the clone does not share item objects
            // with the source.
            var existingItems = existing.Items == null
                ? null
                : existing.Items.Select(x =>  new InvoiceItem(x.Name, x.Quantity, x.Rate, x.Notes, x.Taxes)).ToArray();

            // The given name becomes the clone's invoice number. Client, currency, dates, items,
            // discount, notes and payments all come from the source invoice.
            var newInvoice = await _invoiceDatabase.SaveAsync(Invoice.CreateNew(existing.Client == null 
                    ? null 
                    : new InvoiceClient(existing.Client.Id, existing.Client.Name, existing.Client.Address), 
                existing.Currency, existing.CurrencySignPositionRight, existing.From, name, existing.InvoiceDate, existing.DueDate,
                existingItems, existing.Reference , existing.Discount, existing.Notes, existing.Payments), cancellationToken);
			await _invoiceDatabase.SaveAsync(newInvoice, CancellationToken.None);

			return Ok();
        }

		[HttpPost]
        [Route("save")]
        public async Task<int?> Save([FromBody] InvoiceModel viewModel, CancellationToken cancellationToken)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

            // A null Id means a new invoice is created; otherwise the stored invoice is updated.
            // Either way the saved invoice's Id is returned.
            if (viewModel.Id == null)
            {
                var invoice = await _invoiceDatabase.SaveAsync(Invoice.CreateNew(viewModel.Client == null 
                        ? null 
                        : new InvoiceClient(viewModel.Client.Id, viewModel.Client.Name, viewModel.Client.Address), 
                    viewModel.Currency, viewModel.CurrencySignPositionRight, viewModel.From, viewModel.InvoiceNumber,
                    viewModel.InvoiceDate, viewModel.DueDate, viewModel.Items == null 
                        ? null 
                        : viewModel.Items.Select(x => 
                            new InvoiceItem(x.Name, x.Quantity, x.Rate, x.Notes, x.Taxes)).ToArray(), 
                    viewModel.Reference, viewModel.Discount, viewModel.Notes, viewModel.Payments), CancellationToken.None);

                return invoice.Id;
            }
            else
            {
                // The null-forgiving operator assumes the posted Id exists in the database.
                var invoice = await _invoiceDatabase.GetAsync(viewModel.Id.Value, CancellationToken.None);
                // Update receives the same field set as CreateNew, so every field is overwritten
                // from the posted model.
                var newInvoice = await _invoiceDatabase.SaveAsync(invoice!.Update(
                    viewModel.Client == null 
                        ? null 
                        : new InvoiceClient(viewModel.Client.Id, viewModel.Client.Name, viewModel.Client.Address), 
                    viewModel.Currency, viewModel.CurrencySignPositionRight, viewModel.From, viewModel.InvoiceNumber, 
                    viewModel.InvoiceDate, viewModel.DueDate, viewModel.Items == null 
                        ? null 
                        : viewModel.Items.Select(x => 
                            new InvoiceItem(x.Name, x.Quantity, x.Rate, x.Notes, x.Taxes)).ToArray(), 
                    viewModel.Reference, viewModel.Discount, viewModel.Notes, viewModel.Payments), CancellationToken.None);
                
                return newInvoice.Id;
            }
        }

		[HttpPost]
        [Route("delete")]
        public async Task Delete(int id, CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// Deletes by id with no existence check, and ignores the request's cancellation token.
			await _invoiceDatabase.DeleteAsync(id, CancellationToken.None);
        }

        [HttpPost]
        [Route("toPdf")]
        public async Task<string[]> CreatePdf(int id, CancellationToken cancellationToken)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// The invoice is dereferenced below without a null check, so an unknown id is not
			// handled here.
			var invoice = await _invoiceDatabase.GetAsync(id, cancellationToken);
			var snapshot = _globalAppSettings.GetSnapshot();
			var translation = await _translationCache.GetTranslationAsync(true, cancellationToken);
			var viewModel = new InvoicePdfViewModel(invoice!, snapshot.GetInvoicingLogo(), translation.Mapper, 
				snapshot.GetDisplayDecimalSeparator(), snapshot.GetDisplayDateFormat());
			// InvoicePdfGenerator renders the view model built from the invoice, logo,
			// translations and display formats.
			var pdfInBytes = InvoicePdfGenerator.CreatePdf(viewModel);

			Response.ContentType = Http.MediaTypes.ApplicationJson;
			// The attachment filename comes from the invoice number, for example Invoice42.pdf.
			// The second header lets cross-origin browser code read Content-Disposition.
			Response.Headers.Append("Content-Disposition", $"attachment; filename=Invoice{invoice!.InvoiceNumber}.pdf");
			Response.Headers.Append("Access-Control-Expose-Headers", "Content-Disposition");
			// Each byte becomes its decimal string, so bytes 37, 80 are returned as the JSON array
			// ["37","80"]. The client must rebuild the PDF bytes from that array.
			return pdfInBytes.Select(x => x.ToString()).ToArray();
        }

		[HttpPost]
        [Route("toPdfFromValues")]
        public async Task<string[]> CreatePdfFromValues([FromBody] InvoiceModel viewModel, CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);
			// Builds an invoice from the posted values without saving it, so the PDF can be
			// previewed before storing.
			var invoice = Invoice.CreateNew(viewModel.Client == null 
					? null 
					: new InvoiceClient(viewModel.Client.Id, viewModel.Client.Name, viewModel.Client.Address), 
				viewModel.Currency, viewModel.CurrencySignPositionRight, viewModel.From, viewModel.InvoiceNumber, 
				viewModel.InvoiceDate, viewModel.DueDate, viewModel.Items == null 
					? null 
					: viewModel.Items.Select(x =>
						new InvoiceItem(x.Name, x.Quantity, x.Rate, x.Notes, x.Taxes)).ToArray(), 
				viewModel.Reference, viewModel.Discount, viewModel.Notes, viewModel.Payments);
			var snapshot = _globalAppSettings.GetSnapshot();
			var translation = await _translationCache.GetTranslationAsync(true, cancellationToken);
			var viewPdfModel = new InvoicePdfViewModel(invoice, snapshot.GetInvoicingLogo(), translation.Mapper, 
				snapshot.GetDisplayDecimalSeparator(), snapshot.GetDisplayDateFormat());
			var pdfInBytes = InvoicePdfGenerator.CreatePdf(viewPdfModel);

			Response.ContentType = Http.MediaTypes.ApplicationJson;
			Response.Headers.Append("Content-Disposition", $"attachment; filename=Invoice{invoice.InvoiceNumber}.pdf");
			Response.Headers.Append("Access-Control-Expose-Headers", "Content-Disposition");
			return pdfInBytes.Select(x => x.ToString()).ToArray();
		}

		[HttpPost("saveLogo")]
		public async Task<IActionResult> PostLogo(IFormFile file)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			// An empty upload still returns 200 but leaves the stored logo untouched.
			if (file.Length > 0)
			{
				using (var ms = new MemoryStream())
				{
					// The whole upload is buffered in memory because the logo is stored as a byte
					// array.
					await file.CopyToAsync(ms);
					var fileInBytes = ms.ToArray();
					using (var updater = (_multitenancySettings.Enabled)
					       ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
					       : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
					{
						// Replaces any existing logo. The uploaded filename is kept because
						// GetLogo derives the content type from it.
						updater.SetInvoicingLogo(new InvoiceLogo(file.FileName, fileInBytes));
						await updater.CommitAsync(CancellationToken.None);
					}
				}
			}

            return Ok();
        }

		[HttpPost("deleteLogo")]
		public async Task<IActionResult> DeleteLogo()
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			using (var updater = (_multitenancySettings.Enabled)
			       ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
			       : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
			{
				// Setting null removes the logo, which later makes LogoExists return false and
				// GetLogo return an empty 200.
				updater.SetInvoicingLogo(null);
				await updater.CommitAsync(CancellationToken.None);
				return Ok();
			}
        }

		[HttpGet("getLogo")]
		public IActionResult GetLogo()
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			var snapshot = _globalAppSettings.GetSnapshot();
            var logo = snapshot.GetInvoicingLogo();
            // No logo gives an empty 200 rather than 404.
            if (logo == null)
            {
                return Ok();
            }

			// The dot is stripped from the extension to form the MIME type. For example,
			// "logo.png" gives ".png", then "png", then "image/png". A name without an extension
			// yields "image/".
			var extension = Path.GetExtension(logo.Filename);
			if (!string.IsNullOrEmpty(extension))
				extension = extension.Remove(0, 1);
			return File(logo.FileContents, "image/" + extension);
        }

		[HttpGet("logoExists")]
		public IActionResult LogoExists()
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureInvoicing);

			var snapshot = _globalAppSettings.GetSnapshot();
            var logo = snapshot.GetInvoicingLogo();
            // Returns only a boolean, so the client can check for a logo without downloading it.
            return Ok(logo != null);
        }
    }
