using Oblatix.CyveTor.Shared.Databases.Timelines;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: an upload of activities, under the update key the server gave last and the
/// key for the next upload.
/// </summary>
public class ActivityUpdatesResource
{
    public string TimelineKey { get; set; }

    public string? CurrentUpdateKey { get; set; }

    public string? NewUpdateKey { get; set; }

    public object? UpdateData { get; set; }

    public dynamic? ClientEnvironment { get; set; }

    public ActivityUpdateResource[]? Activities { get; set; }
}

/// <summary>
/// An activity by the device's own id: its values (start, end, …), or deleted.
/// </summary>
public class ActivityUpdateResource
{
    public int Id { get; set; }

    public bool IsDeleted { get; set; }

    public EntityValues? Values { get; set; }
}
