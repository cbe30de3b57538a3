using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The image of a device's screenshot or thumbnail (the URL a screenshot list gave).
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record DownloadScreenshotRequest(string EnvironmentId, string Url) : IRequest<FileStreamResponse>;
