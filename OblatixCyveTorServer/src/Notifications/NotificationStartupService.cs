/*
 * Runs notification upkeep for the lifetime of the host. StartAsync starts a repeating daily
 * timer, launches one collection pass at once that also deletes notifications older than 30 days,
 * and starts SSE forwarding of saved notifications. It reports Completed right away without
 * waiting for that pass. StopAsync cancels the linked token shared by every collection pass and
 * then stops the long-running task runner. StopAsync relies on StartAsync having created the token
 * source first, and StartAsync may run only once per instance because
 * NotificationsSavedService.Start throws on a second call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;

namespace Oblatix.CyveTor.Server.Notifications;

public class NotificationStartupService : IStartupService
{
    private readonly NotificationService _notificationService;
    private readonly NotificationsSavedService _notificationsSavedService;
    private readonly LongRunningTaskRunner _longRunningTaskRunner;
    private readonly ILogger<NotificationStartupService> _logger;
    /// <summary>
    /// One day is 86,400,000 ms; System.Timers.Timer takes milliseconds and by default repeats
    /// after each interval.
    /// </summary>
    private readonly double _checkInterval = TimeSpan.FromDays(1).TotalMilliseconds;

    private CancellationTokenSource? _cancellationTokenSource;
    private Timer? _notificationTimer;

    public NotificationStartupService(NotificationService notificationService, NotificationsSavedService notificationsSavedService, LongRunningTaskRunner longRunningTaskRunner, ILoggerFactory loggerFactory)
    {
        _notificationService = notificationService;
        _notificationsSavedService = notificationsSavedService;
        _longRunningTaskRunner = longRunningTaskRunner;
        _logger = loggerFactory.CreateLogger<NotificationStartupService>();
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Linked so that either the host's token or StopAsync cancels pending collection passes.
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _notificationTimer = new Timer(_checkInterval);
        _notificationTimer.Elapsed += NotificationTimer_Elapsed;
        _notificationTimer.Start();

        // Not awaited, so startup finishes without waiting for this first pass.
        _notificationService.CollectGarbageAsync(deleteOlderThan30Days: true, _cancellationTokenSource.Token).Forget();

        // Throws if already started, which is why StartAsync must not run twice.
        _notificationsSavedService.Start();

        return Task.FromResult(StartupServiceStartResult.Completed);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);
        await _longRunningTaskRunner.StopAsync().ConfigureAwait(false);
    }

    private void NotificationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // Fires on a thread-pool thread. Because the task is not awaited, the catch only sees
            // exceptions thrown while starting the call.
            _notificationService.CollectGarbageAsync(deleteOlderThan30Days: false, cancellationToken: _cancellationTokenSource.Token).Forget();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while deleting old notifications");
        }
    }
}
