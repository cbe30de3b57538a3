using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Plugins.TagSources;

/// <summary>
/// A plug-in's tag combinations for the current user; a plug-in that offers tags registers one
/// with the container.
/// </summary>
public interface ITagSource
{
    Task UpdateAsync(CancellationToken cancellationToken);

    IAsyncEnumerable<TagCombination> GetTagCombinationsAsync(CancellationToken cancellationToken);
}
