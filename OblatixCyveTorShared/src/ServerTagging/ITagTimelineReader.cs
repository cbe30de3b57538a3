using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.ServerTagging;

public interface ITagTimelineReader
{
    /// <summary>
    /// The current user's Tag timeline on the server, or null.
    /// </summary>
    Task<Timeline?> GetTagTimelineAsync(CancellationToken cancellationToken);
}
