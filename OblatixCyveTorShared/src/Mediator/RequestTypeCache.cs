using System.Reflection;

namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// The request types of the given assemblies by the name remote callers use: the simple name
/// without the "Request" ending (HasAnyAuthorizedResourcesRequest is HasAnyAuthorizedResources).
/// </summary>
public class RequestTypeCache
{
    private readonly IReadOnlyDictionary<string, Type> _types;

    public RequestTypeCache(IEnumerable<Assembly> assemblies)
    {
        _types = assemblies.Distinct()
            .SelectMany(a => a.GetTypes())
            .Where(t => t is { IsAbstract: false, IsGenericTypeDefinition: false } && GetResponseType(t) != null)
            .ToDictionary(t => RemoveSuffix(t.Name), StringComparer.OrdinalIgnoreCase);
    }

    public Type? GetType(string requestName) => _types.GetValueOrDefault(RemoveSuffix(requestName));

    private static string RemoveSuffix(string name) => name.EndsWith("Request") ? name[..^"Request".Length] : name;

    /// <summary>
    /// The TResponse of the IRequest&lt;TResponse&gt; that the type implements, or null.
    /// </summary>
    public static Type? GetResponseType(Type requestType)
    {
        return requestType.GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequest<>))
            ?.GetGenericArguments()[0];
    }
}
