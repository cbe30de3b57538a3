using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Makes the thumbnails of a device's screenshots (their URLs, comma separated).
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GenerateTimelineThumbnailsRequest(string EnvironmentId, string Urls) : IRequest<GenerateTimelineThumbnailsResponse>;

public record GenerateTimelineThumbnailsResponse(string EnvironmentId, TimelineScreenshotModel[]? Screenshots, string? Timestamp);
