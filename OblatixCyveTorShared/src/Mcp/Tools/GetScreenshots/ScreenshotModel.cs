using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;

/// <summary>
/// A screenshot as the tools show it; its sequence is its time in Unix milliseconds and its time the
/// clock time it was taken at ('yyyy-MM-ddTHH:mm:ss').
/// </summary>
public record ScreenshotModel(long Sequence, string Time, int? Width, int? Height, long FileSize, string MimeType)
{
    public static ScreenshotModel Create(CaptureFile file) =>
        new(GetSequence(file), file.Time.ToString("yyyy-MM-dd'T'HH:mm:ss"), file.Width, file.Height, file.Size, GetMimeType(file.Extension));

    public static long GetSequence(CaptureFile file) => file.Time.ToUnixTimeMilliseconds();

    public static string GetMimeType(string extension) => extension.ToLowerInvariant() switch
    {
        "jpg" or "jpeg" => "image/jpeg",
        var other => "image/" + other
    };
}
