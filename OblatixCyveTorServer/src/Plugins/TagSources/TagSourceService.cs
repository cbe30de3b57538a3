using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Plugins.TagSources;

/// <summary>
/// The tag combinations that outside sources offer, as last read from them: those of every
/// plug-in's tag source, in the order the plug-ins were registered.
/// </summary>
public class TagSourceService(IEnumerable<ITagSource> tagSources)
{
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        foreach (var tagSource in tagSources)
        {
            await tagSource.UpdateAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public IAsyncEnumerable<TagCombination> GetTagCombinationsAsync(CancellationToken cancellationToken) =>
        tagSources.ToAsyncEnumerable().SelectMany(s => s.GetTagCombinationsAsync(cancellationToken));
}
