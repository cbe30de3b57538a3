using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

/// <summary>
/// A screenshot file of a user's storage (the folder of a device).
/// </summary>
public record CaptureFile(int UserId, string StorageId, DateTimeOffset Time, int? Width, int? Height, long Size, bool ApplicationChanged, string Extension)
{
    public string FileName => CaptureFileHelper.CreateFileName(Time, Width, Height, Size, ApplicationChanged, Extension);

    public string ThumbnailFileName => CaptureFileHelper.CreateFileName(Time, Width, Height, Size, ApplicationChanged, "jpg", true);
}
