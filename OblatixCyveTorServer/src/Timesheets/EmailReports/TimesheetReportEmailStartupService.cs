/*
 * StartAsync starts a background loop and returns at once. The loop waits until one second past
 * each full minute and then asks the sender for the reports due at that moment. StopAsync cancels
 * the shared token source, which ends both the wait and the loop. Failures are logged and the loop
 * goes on.
 */
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// Sends the timesheet e-mails that have fallen due, at the start of every minute until the server
/// stops.
/// </summary>
public class TimesheetReportEmailStartupService(TimesheetReportEmailSender timesheetReportEmailSender, TimeProvider timeProvider) : IStartupService
{
    private readonly CancellationTokenSource _stopping = new();

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _ = Task.Run(async () =>
        {
            while (!_stopping.IsCancellationRequested)
            {
                var now = timeProvider.GetUtcNow();
                // Example: at 10:15:42.3 the remainder is 42.3 s, so the delay is 60 - 42.3 + 1 =
                // 18.7 s and the loop wakes at 10:16:01. ContinueWith swallows the cancellation of
                // the delay, so stopping leads back to the loop check.
                await Task.Delay(TimeSpan.FromMinutes(1) - TimeSpan.FromTicks(now.Ticks % TimeSpan.TicksPerMinute) + TimeSpan.FromSeconds(1), timeProvider, _stopping.Token)
                    .ContinueWith(_ => { }).ConfigureAwait(false);
                try
                {
                    // The time is read again after waking, so the sender gets the moment of the
                    // pass, not the moment the wait began.
                    await timesheetReportEmailSender.SendScheduledReportsAsync((DateTimeSeconds)timeProvider.GetUtcNow().UtcDateTime, _stopping.Token).ConfigureAwait(false);
                }
                catch (Exception e) when (!_stopping.IsCancellationRequested)
                {
                    ApplicationLog.WriteError($"Sending the timesheet e-mails failed: {e.Message}");
                }
            }
        });

        // Returns Ok before the first pass has run.
        return Task.FromResult(StartupServiceStartResult.Ok);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _stopping.Cancel();
        return Task.CompletedTask;
    }
}
