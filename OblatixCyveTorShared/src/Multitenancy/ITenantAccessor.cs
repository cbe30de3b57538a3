/*
 * Gives the tenant that the current context runs for.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface ITenantAccessor
{
    Tenant Tenant { get; }
}
