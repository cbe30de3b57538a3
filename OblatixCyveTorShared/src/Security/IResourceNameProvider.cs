using Oblatix.CyveTor.Shared.Ioc.Autofac;

namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// Names the resources of one type, by id.
/// </summary>
public interface IResourceNameProvider : IKeyedServiceProvider<ResourceType>
{
    Task<IReadOnlyDictionary<string, string>> GetResourceNamesAsync(IEnumerable<string> ids, CancellationToken cancellationToken);
}
