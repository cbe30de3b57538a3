/*
 * At startup, replaces ApiHelper's static minimum and maximum supported API versions with values
 * from the global app settings snapshot. Stopping does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class ApiConfigurationStartupService : IStartupService
{
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;

    public ApiConfigurationStartupService(IGlobalAppSettingsSnapshot appSettingsSnapshot)
    {
        _appSettingsSnapshot = appSettingsSnapshot;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // When a setting comes back null, the ?? keeps the current value (2 for min, 3 for max
        // unless already changed). These are static, so every later IsValidApiVersion check in the
        // process sees the result.
        ApiHelper.MinSupportedApiVersion = _appSettingsSnapshot.Get<int?>("api.minSupportedVersion") ?? ApiHelper.MinSupportedApiVersion;
        ApiHelper.MaxSupportedApiVersion = _appSettingsSnapshot.Get<int?>("api.maxSupportedVersion") ?? ApiHelper.MaxSupportedApiVersion;

        return Task.FromResult(StartupServiceStartResult.None);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
