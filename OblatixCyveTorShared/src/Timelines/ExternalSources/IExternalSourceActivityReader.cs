namespace Oblatix.CyveTor.Shared.Timelines.ExternalSources;

/// <summary>
/// Reads the activities of a timeline whose source (Timeline.Source) is outside the server;
/// registered keyed by that source.
/// </summary>
public interface IExternalSourceActivityReader
{
    Task<ExternalSourceActivity[]> GetActivitiesAsync(Timeline timeline, DateTime fromLocalTime, DateTime toLocalTime, CancellationToken cancellationToken);
}
