/*
 * Pairs a resource type with an operation to key AuthorizationToken.ResourceIds.
 */
namespace Oblatix.CyveTor.Shared.Security;

public record struct ResourceTypeOperation(ResourceType ResourceType, Operation Operation);
