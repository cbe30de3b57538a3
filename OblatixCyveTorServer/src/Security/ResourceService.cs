/*
 * Looks up display names for a mixed set of resource keys. Keys are grouped by type, and each
 * group goes in one call to the provider for that type. A key gets an empty string when its type
 * has no provider or the provider returns no name for its id.
 */
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security;

public class ResourceService(Func<ResourceType, IResourceNameProvider?> getResourceNameProviderOrNull)
{
    public async Task<Dictionary<ResourceKey, string>> GetResourceNamesAsync(
        IEnumerable<ResourceKey> resourceKeys,
        CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<ResourceKey, string>();

        foreach (var resourceKeyGroup in resourceKeys.GroupBy(k => k.Type))
        {
            var resourceNameProvider = getResourceNameProviderOrNull(resourceKeyGroup.Key);
            var namesByIds = resourceNameProvider == null
                ? new Dictionary<string, string>()
                : await resourceNameProvider
                    .GetResourceNamesAsync(resourceKeyGroup.Select(g => g.Id), cancellationToken)
                    .ConfigureAwait(false);

            foreach (var resourceKey in resourceKeyGroup)
                result.Add(resourceKey, namesByIds.GetValueOrDefault(resourceKey.Id) ?? string.Empty);
        }

        return result;
    }
}
