namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The current user's auto-tag timeline, created when missing.
/// </summary>
public interface IAutoTagTimelineService
{
    Task<Timeline> CreateAutoTagTimelineAsync(CancellationToken cancellationToken);
}
