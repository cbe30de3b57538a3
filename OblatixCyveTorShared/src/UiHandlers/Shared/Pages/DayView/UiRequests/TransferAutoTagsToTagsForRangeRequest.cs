using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The same as TransferAutoTagsToTagsRequest for the days From..To, run in the background.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record TransferAutoTagsToTagsForRangeRequest(int? UserId, string TimelineKey, DateOnly From, DateOnly To, string TagMode) : IRequest<Unit>;
