namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// A user's rights when the token was made: the operations granted on each resource, and for each
/// resource type and operation the ids of the resources it is granted on.
/// </summary>
public class AuthorizationToken
{
    /// <summary>
    /// The token of a context without a user; it grants nothing.
    /// </summary>
    public static readonly AuthorizationToken NotSet = new(
        new Dictionary<ResourceKey, IReadOnlySet<Operation>>(),
        new Dictionary<ResourceTypeOperation, IReadOnlySet<string>>());

    public AuthorizationToken(
        IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> operations,
        IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> resourceIds)
    {
        Operations = operations;
        ResourceIds = resourceIds;
    }

    public IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> Operations { get; }

    public IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> ResourceIds { get; }
}
