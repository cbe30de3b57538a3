namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// Waits for a timeline's report to reach a change of its log. The activity report is written in
/// the same call that stores the changes, so it never lags behind a stored change.
/// </summary>
public class ReportService
{
    public Task WaitForReportAsync(string reportName, string timelinePublishKey, long? sequence, TimeSpan timeout, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
