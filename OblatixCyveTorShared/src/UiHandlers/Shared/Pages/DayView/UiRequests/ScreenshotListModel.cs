namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// A device's screenshots, with the timestamp to ask for later ones.
/// </summary>
public record ScreenshotListModel(string EnvironmentId, TimelineScreenshotModel[]? Screenshots, string? Timestamp);

/// <summary>
/// One screenshot: its clock time and UTC offset in hours, its size, whether the application had
/// just changed, and the URLs of the image and of its thumbnail (none until one is made).
/// </summary>
public class TimelineScreenshotModel(DateTime? time, TimelineScreenshotSizeModel? size, bool applicationChanged, string screenshotFileUrl, string? thumbnailUrl, int utcOffset)
{
    public DateTime? Time { get; } = time;
    public TimelineScreenshotSizeModel? Size { get; } = size;
    public bool ApplicationChanged { get; } = applicationChanged;
    public string ScreenshotFileUrl { get; } = screenshotFileUrl;
    public string? ThumbnailUrl { get; } = thumbnailUrl;
    public int UtcOffset { get; } = utcOffset;
}

public record TimelineScreenshotSizeModel(int Width, int Height)
{
    public static TimelineScreenshotSizeModel GetScreenshotSize(int width, int height) => new(width, height);
}
