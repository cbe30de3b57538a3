using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Plugins.TagSources;

/// <summary>
/// The tag combinations that outside sources offer, as last read from them. No plug-in of this
/// program offers tags yet, so the list is empty.
/// </summary>
public class TagSourceService
{
    private TagCombination[] _tagCombinations = [];

    public Task UpdateAsync(CancellationToken cancellationToken)
    {
        _tagCombinations = [];
        return Task.CompletedTask;
    }

    public IAsyncEnumerable<TagCombination> GetTagCombinationsAsync(CancellationToken cancellationToken) => _tagCombinations.ToAsyncEnumerable();
}
