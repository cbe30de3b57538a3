using System.Security;

namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// Permission checks on a token. IsAdmin on the server grants every operation.
/// </summary>
public static class AuthorizationTokenExtensions
{
    public static bool IsAuthorized(this AuthorizationToken token, Operation operation)
    {
        return token.Operations.TryGetValue(ResourceKey.Server, out var operations)
               && (operations.Contains(operation) || operations.Contains(Operation.IsAdmin));
    }

    /// <summary>
    /// Throws a SecurityException, which the server answers with 403, unless the operation is
    /// granted on the server.
    /// </summary>
    public static void AssertAuthorized(this AuthorizationToken token, Operation operation)
    {
        if (!token.IsAuthorized(operation))
        {
            throw new SecurityException($"Unauthorized operation: {operation}");
        }
    }

    /// <summary>
    /// The operations granted on the server: all of them but NoUiPermissions for an administrator.
    /// </summary>
    public static IReadOnlySet<Operation> GetAuthorizedOperations(this AuthorizationToken token)
    {
        var operations = token.Operations.GetValueOrDefault(ResourceKey.Server) ?? new HashSet<Operation>();
        return operations.Contains(Operation.IsAdmin) ? Enum.GetValues<Operation>().Where(o => o != Operation.NoUiPermissions).ToHashSet() : operations;
    }

    /// <summary>
    /// The teams on which the operation is granted through a team role.
    /// </summary>
    public static int[] GetAuthorizedTeamIds(this AuthorizationToken token, Operation operation)
    {
        return token.GetAuthorizedResourceKeys(operation)
            .Where(k => k.Type == ResourceType.Team)
            .Select(k => int.Parse(k.Id))
            .ToArray();
    }

    /// <summary>
    /// The resources on which the operation is granted; an administrator has every operation on
    /// the server.
    /// </summary>
    public static IEnumerable<ResourceKey> GetAuthorizedResourceKeys(this AuthorizationToken token, Operation operation)
    {
        return token.Operations
            .Where(kv => kv.Value.Contains(operation) || kv.Key == ResourceKey.Server && kv.Value.Contains(Operation.IsAdmin))
            .Select(kv => kv.Key);
    }

    public static IEnumerable<string> GetAuthorizedResourceIds(this AuthorizationToken token, ResourceTypeOperation resourceTypeOperation)
    {
        return token.ResourceIds.GetValueOrDefault(resourceTypeOperation) ?? Enumerable.Empty<string>();
    }
}
