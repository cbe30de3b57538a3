namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A cache that can be switched off, so that every read goes to the source.
/// </summary>
public interface ICacheThingsAsync
{
    Task EnableCacheAsync(bool enabled, CancellationToken cancellationToken);
}
