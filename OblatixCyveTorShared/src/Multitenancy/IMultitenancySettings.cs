namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// Whether the server keeps each user's data apart, as a tenant of its own.
/// </summary>
public interface IMultitenancySettings
{
    bool Enabled { get; }
}
