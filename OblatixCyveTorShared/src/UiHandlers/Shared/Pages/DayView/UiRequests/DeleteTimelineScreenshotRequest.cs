using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Deletes one screenshot of a device (its URL from a screenshot list).
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record DeleteTimelineScreenshotRequest(string EnvironmentId, string Image) : IRequest<Unit>;
