/*
 * Creates an administrator account during server startup. When the settings have an admin.username
 * key, the credentials come from admin.username and admin.password; otherwise they come from the
 * startup arguments, but only if those arguments request it. The security service is obtained once
 * from a factory, and when it is null the whole step is skipped and startup continues.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Security;

public class AddAdministratorStartupService : IStartupService
{
	private readonly ISecurityService? _securityService;
	private readonly ServerStartupArguments _startupArguments;
	private readonly GlobalAppSettings _appSettings;
	private readonly ILogger<AddAdministratorStartupService> _logger;

	public AddAdministratorStartupService(
		SecurityServiceFactory securityServiceFactory,
		ServerStartupArguments startupArguments,
		GlobalAppSettings appSettings,
		ILogger<AddAdministratorStartupService> logger)
	{
		_startupArguments = startupArguments;
		_appSettings = appSettings;
		_logger = logger;
		// The factory result is kept for the service's lifetime; a null here makes StartAsync
		// return Ok without doing anything.
		_securityService = securityServiceFactory.Create();
	}

	public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		if (_securityService == null)
		{
			return StartupServiceStartResult.Ok;
		}

		var settings = _appSettings.GetSnapshot();

		// Settings take precedence: a non-null username here means the startup-argument path is
		// never considered, even when AddAdmin is set.
		var settingsUsername = settings.Get<string?>("admin.username");
		if (settingsUsername != null)
		{
			_logger.LogInformation("Admin is being added from settings.");
			var settingsPassword = settings.Get<string?>("admin.password");
			// The result of this call is not inspected, so this path falls through to the final Ok
			// whatever the call returns.
			await _securityService.AddAdministratorAsync(settingsUsername, settingsPassword, false, false, cancellationToken).ConfigureAwait(false);
		}
		else if (_startupArguments.AddAdmin)
		{
			_logger.LogInformation("Admin is being added from startup arguments.");
			var addAdministratorResult = await _securityService.AddAdministratorAsync(_startupArguments.Username, _startupArguments.Password, true, true, cancellationToken).ConfigureAwait(false);
			// Only Failed stops startup as a critical error; Ok and any other result value let
			// startup continue.
			return addAdministratorResult switch
			{
				AddAdministratorResult.Ok => StartupServiceStartResult.Ok,
				AddAdministratorResult.Failed => StartupServiceStartResult.CriticalError,
				_ => StartupServiceStartResult.Ok
			};
		}

		return StartupServiceStartResult.Ok;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(true);
	}
}
