/*
 * Reads and saves the global screenshot settings, and each endpoint first asserts that the caller
 * may modify them. A read takes a fresh snapshot of the global app settings and, under
 * OpenIdConnect authentication, returns only the enabled flag. A save does nothing under
 * OpenIdConnect. Otherwise it opens a global-scope updater, sets either the full settings or just
 * the flag, and commits.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots
{
	[Route("ui-api/screenshotsSettings")]
	[Authorize]
	public class ScreenshotsSettingsController : Controller
	{
		private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
		private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
		private readonly GlobalAppSettings _globalAppSettings;

		public ScreenshotsSettingsController(
			IAuthorizationTokenAccessor authorizationTokenAccessor,
			IGlobalAppSettingsSnapshot appSettingsSnapshot,
			GlobalAppSettings globalAppSettings)
		{
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_appSettingsSnapshot = appSettingsSnapshot;
			_globalAppSettings = globalAppSettings;
		}

		[HttpGet]
		[Route("")]
		public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
		{
			var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ModifyScreenshotsSettings);
			var screenshotsSettings = appSettingsSnapshot.GetScreenshotsSettings();

			// Under OpenIdConnect, KeepDays and Dir are never assigned and stay null, so the
			// client sees only Enabled.
			return appSettingsSnapshot.AuthenticationType() == "OpenIdConnect"
				? new ScreenshotsSettingsViewModel() {Enabled = screenshotsSettings.Enabled}
				: new ScreenshotsSettingsViewModel() {Enabled = screenshotsSettings.Enabled, KeepDays = screenshotsSettings.KeepDays, Dir = screenshotsSettings.Dir };
		}

		[HttpPost]
		[Route("")]
		public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string path, bool isPathDefault, int? daysLimitValue)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ModifyScreenshotsSettings);

			// This checks the injected snapshot, not a fresh one from _globalAppSettings as the
			// read does; under OpenIdConnect the request still succeeds but changes nothing.
			if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
			{
				if (screenshotsEnabled)
				{
					using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
					// When isPathDefault is true, null is passed in place of path: (true,
					// "D:\\shots", true, 30) saves no directory and 30 days.
					updater.SetScreenshotsSettings(new ScreenshotsSettings(true, isPathDefault ? null : path, null, daysLimitValue, true));
					await updater.CommitAsync();
				}
				else
				{
					using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
					// Disabling passes only the flag, so path, isPathDefault and daysLimitValue
					// are ignored on this branch.
					updater.SetScreenshotsEnabled(screenshotsEnabled);
					await updater.CommitAsync();
				}
			}
		}
	}

	/// <summary>
	/// Dir and KeepDays remain null when the read hides them for OpenIdConnect.
	/// </summary>
	public class ScreenshotsSettingsViewModel
	{
		public bool Enabled { get; set; }
		public string Dir { get; set; }
		public int? KeepDays { get; set; }
	}
}
