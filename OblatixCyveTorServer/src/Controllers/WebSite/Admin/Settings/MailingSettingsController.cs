/*
 * Serves the admin API for outgoing mail configuration: listing predefined SMTP providers,
 * reading, deleting and saving the stored settings, and sending a test mail. Every action first
 * asserts that the caller may change email settings. Saving and test sending share one validation
 * routine. After that, for any provider other than the custom one, they replace port, host, SSL
 * and auth with the provider's own values. Saved changes are collected on a global-scope updater
 * and committed with CommitAsync before the updater is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Mailing.TestMail;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using static Oblatix.CyveTor.Shared.Security.AuthorizationTokenExtensions;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings
{
	[Route("ui-api/mailingSettings")]
	public class MailingSettingsController : Controller
	{
		private readonly PredefinedSmtpProviderDic _predefinedSmtpProviderDic;
		private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly TestMail _testMail;
		private readonly ILogger<MailingSettingsController> _logger;

		public MailingSettingsController(
			PredefinedSmtpProviderDic predefinedSmtpProviderDic,
			IAuthorizationTokenAccessor authorizationTokenAccessor,
			GlobalAppSettings globalAppSettings,
			TestMail testMail,
			ILogger<MailingSettingsController> logger)
		{
			_predefinedSmtpProviderDic = predefinedSmtpProviderDic;
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_globalAppSettings = globalAppSettings;
			_testMail = testMail;
			_logger = logger;
		}

		[Authorize(Policy = "IsNotCloud")]
		[HttpGet]
		[Route("getPredefinedSmtpProviders")]
		public object GetPredefinedSmtpProviders()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeEmailSettings);
			return _predefinedSmtpProviderDic.GetAll();
		}

		[Authorize(Policy = "IsNotCloud")]
		[HttpGet]
		[Route("getMailingSettings")]
		public EmailModel GetMailingSettings()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeEmailSettings);
			return new EmailModel(_globalAppSettings.GetSnapshot());
		}

		[Authorize(Policy = "IsNotCloud")]
		[HttpPost]
		[Route("removeEmailAccount")]
		public async Task RemoveEmailAccount()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeEmailSettings);

			using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
			updater.DeleteEmailSettings();
			await updater.CommitAsync();
		}

		[Authorize(Policy = "IsNotCloud")]
		[HttpPost]
		[Route("postMailingSettings")]
		public async Task PostMailingSettings(string fromMail, string fromMailAddress, int predefinedSmtpProviderId, int? port, string hostName, bool sslEnabled, bool authEnabled, string username, string password, bool passwordChanged)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeEmailSettings);
			var predefinedProviders = _predefinedSmtpProviderDic.GetAll();

			// Validation runs on the values the client sent, before any predefined provider
			// overrides them. A failure surfaces as an unhandled exception, not as a result.
			if (!ValidateMailingParams(predefinedSmtpProviderId, predefinedProviders, port, hostName, authEnabled, username, password, passwordChanged, sslEnabled))
			{
				throw new Exception("Mailing settings validation failed.");
			}

			// For a predefined provider the client's connection fields are ignored and replaced by
			// the provider's. Only the custom id keeps what the user typed.
			if (predefinedSmtpProviderId != PredefinedSmtpProviderDic.Custom)
			{
				var provider = _predefinedSmtpProviderDic.Get(predefinedSmtpProviderId);
				port = provider.Port;
				hostName = provider.HostName;
				sslEnabled = provider.SslEnabled;
				authEnabled = provider.AuthEnabled;
			}

			using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
			// A blank name or the literal "CyveTor Report" deletes the stored display name instead
			// of saving it.
			if (string.IsNullOrWhiteSpace(fromMail) || fromMail == "CyveTor Report")
			{
				updater.Delete("email.fromDisplayName");
			}
			else
			{
				updater.SetEmailFromDisplayName(fromMail);
			}

			// Blank strings are stored as null. The provider id is stored only for predefined
			// providers, so a custom setup keeps null there.
			updater.SetEmailFromAddress(string.IsNullOrWhiteSpace(fromMailAddress) ? null : fromMailAddress);
			updater.SetEmailSmtpProviderId(predefinedSmtpProviderId != PredefinedSmtpProviderDic.Custom ? predefinedSmtpProviderId : null);
			updater.SetEmailPort(port);
			updater.SetEmailHostName(string.IsNullOrWhiteSpace(hostName) ? null : hostName);
			updater.SetEmailAuthEnabled(authEnabled);
			updater.SetEmailSslEnabled(sslEnabled);
			updater.SetEmailUsername(string.IsNullOrWhiteSpace(username) ? null : username);
			// The password is touched only when the client flags it as changed. It is then stored
			// encrypted, or cleared when null.
			if (passwordChanged)
			{
				updater.SetEmailPassword(password == null ? null : EncryptionHelper.Encrypt(password));
			}

			await updater.CommitAsync();
		}

		[Authorize]
		[HttpPost]
		[Route("sendTestMail")]
		public async Task<ObjectResult> SendTestMail(int predefinedSmtpProviderId, int? port, string hostName, bool sslEnabled, bool authEnabled, string username, string password, string senderEmailAddress, string? senderFriendlyName, string recipients)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeEmailSettings);

			var predefinedProviders = _predefinedSmtpProviderDic.GetAll();

			// A password equal to the fixed masked value means the user did not retype it, so the
			// stored password is used. Otherwise the typed one is encrypted the same way
			// PostMailingSettings stores it.
			if (password == "xxxxxxxxx")
			{
				var storedEmailSettings = _globalAppSettings.GetSnapshot().GetEmailSettings();
				password = storedEmailSettings.EmailPassword;
			}
			else
			{
				password = EncryptionHelper.Encrypt(password);
			}

			// passwordChanged is passed as true, so an empty password fails whenever auth is
			// enabled.
			if (!ValidateMailingParams(predefinedSmtpProviderId, predefinedProviders, port, hostName, authEnabled, username, password, true, sslEnabled))
			{
				throw new Exception("Mailing settings validation failed.");
			}

			try
			{
				if (predefinedSmtpProviderId != PredefinedSmtpProviderDic.Custom)
				{
					var provider = _predefinedSmtpProviderDic.Get(predefinedSmtpProviderId);
					port = provider.Port;
					hostName = provider.HostName;
					sslEnabled = provider.SslEnabled;
					authEnabled = provider.AuthEnabled;
				}

				// A missing port falls back to 587, and recipients are read one per line, e.g.
				// "a@x\nb@x" gives two. An invalid sender address throws here and is caught below.
				var settings = new EmailSettings(predefinedSmtpProviderId, hostName, port ?? 587, new System.Net.Mail.MailAddress(senderEmailAddress, senderFriendlyName), sslEnabled, authEnabled, username, password, recipients.Split("\n"));

				await _testMail.SendAsync(settings);

				return Ok(new { message = "Mail sent successfully." });
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, ex.Message);
				return StatusCode(500, new { message = ex.Message });
			}
		}

		/// <summary>
		/// Returns false for an unknown provider id. For the custom provider it also rejects a
		/// missing port, port 465 with SSL on, or an empty host. For a predefined provider it
		/// rejects a username that is not a mail address. With auth on, it rejects an empty
		/// username or a changed but empty password.
		/// </summary>
		private bool ValidateMailingParams(int predefinedSmtpProviderId, List<PredefinedSmtpProvider> allPredifinedProviders, int? port, string hostName, bool authEnabled, string username, string password, bool passwordChanged, bool sslEnabled)
		{
			if (allPredifinedProviders.All(p => p.Id != predefinedSmtpProviderId))
			{
				return false;
			}

			if (predefinedSmtpProviderId == PredefinedSmtpProviderDic.Custom)
			{
				if (port == null || (sslEnabled && port == 465))
				{
					return false;
				}

				if (string.IsNullOrEmpty(hostName))
				{
					return false;
				}
			}
			else
			{
				if (!System.Net.Mail.MailAddress.TryCreate(username, out _))
				{
					return false;
				}
			}

			if (authEnabled && (string.IsNullOrEmpty(username) || (passwordChanged && string.IsNullOrEmpty(password))))
			{
				return false;
			}

			return true;
		}
	}
}
