using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics;

/// <summary>
/// The devices, as "TimelineEnvironment" documents by environment id.
/// </summary>
public class TimelineEnvironmentDatabase(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "TimelineEnvironment";

    public Task<TimelineEnvironment?> GetAsync(string environmentId, CancellationToken cancellationToken = default)
    {
        return documentDatabase.GetAsync<TimelineEnvironment>(DocumentType, environmentId, cancellationToken);
    }

    public Task<TimelineEnvironment[]> GetAllAsync(CancellationToken cancellationToken) => documentDatabase.GetAllAsync<TimelineEnvironment>(DocumentType, cancellationToken);

    /// <summary>
    /// Stores what the client tells of its device; null for an environment without id. A device
    /// keeps the owner it had.
    /// </summary>
    public async Task<TimelineEnvironment?> CreateOrUpdateSystemEnvironmentAsync(SystemEnvironment environment, int? ownerId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(environment.EnvironmentId))
        {
            return null;
        }

        var existing = await GetAsync(environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
        var timelineEnvironment = new TimelineEnvironment(environment, existing?.OwnerId ?? ownerId, existing?.DeviceDisplayName);
        await documentDatabase.SaveAsync(DocumentType, environment.EnvironmentId, timelineEnvironment, cancellationToken).ConfigureAwait(false);
        return timelineEnvironment;
    }

    /// <summary>
    /// Gives the device the name its owner chose (also for the device of a source timeline).
    /// </summary>
    public async Task<TimelineEnvironment> CreateOrUpdateDeviceDisplayNameAsync(string environmentId, string? deviceDisplayName, int? ownerId, bool isSourceTimeline = false, CancellationToken cancellationToken = default)
    {
        var existing = await GetAsync(environmentId, cancellationToken).ConfigureAwait(false);
        var timelineEnvironment = new TimelineEnvironment(existing?.Environment ?? new SystemEnvironment { { "environmentId", environmentId } },
            existing?.OwnerId ?? ownerId, deviceDisplayName);
        await documentDatabase.SaveAsync(DocumentType, environmentId, timelineEnvironment, cancellationToken).ConfigureAwait(false);
        return timelineEnvironment;
    }

    public static bool EnvironmentsEqual(SystemEnvironment? environment, SystemEnvironment? other)
    {
        return environment != null && other != null
               && environment.OrderBy(kv => kv.Key).SequenceEqual(other.OrderBy(kv => kv.Key));
    }
}
