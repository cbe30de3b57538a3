using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Hosting;

public static class StartupHandler
{
    /// <summary>
    /// Runs the registered startup services one after another in the background, then moves the
    /// state to Started; until then requests get the server-starting page. A critical error or an
    /// exception moves it to Failed. The services that started are stopped when the host stops.
    /// </summary>
    public static void OnServicesConfigured(IServiceProvider services)
    {
        var stateAccessor = services.GetRequiredService<StartupServicesStateAccessor>();
        var lifetime = services.GetRequiredService<IHostApplicationLifetime>();
        var startupServices = services.GetServices<IStartupService>().ToArray();
        var started = new List<IStartupService>();

        stateAccessor.State = StartupServicesState.Starting;

        lifetime.ApplicationStopping.Register(() =>
        {
            lock (started)
            {
                started.Each(s => s.StopAsync(CancellationToken.None).GetAwaiter().GetResult());
            }
        });

        Task.Run(async () =>
        {
            try
            {
                foreach (var startupService in startupServices)
                {
                    var result = await startupService.StartAsync(lifetime.ApplicationStopping).ConfigureAwait(false);

                    lock (started)
                    {
                        started.Add(startupService);
                    }

                    if (result == StartupServiceStartResult.CriticalError)
                    {
                        ApplicationLog.WriteError($"Startup service {startupService.GetType().Name} failed.");
                        stateAccessor.State = StartupServicesState.Failed;
                        return;
                    }
                }

                stateAccessor.State = StartupServicesState.Started;
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                stateAccessor.State = StartupServicesState.Failed;
            }
        });
    }
}
