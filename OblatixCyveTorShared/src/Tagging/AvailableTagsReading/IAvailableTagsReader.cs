namespace Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;

public interface IAvailableTagsReader
{
    /// <summary>
    /// The tags the user (the current user without one) may tag with.
    /// </summary>
    Task<AvailableTags> GetAsync(int? userId, bool includeExternalSources, CancellationToken cancellationToken);
}
