using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Copies the approved auto tags of a day (from the auto-tag timeline TimelineKey) into the user's
/// tags; TagMode is a TagMode name.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record TransferAutoTagsToTagsRequest(int? UserId, string TimelineKey, DateOnly Date, string TagMode) : IRequest<TransferAutoTagsToTagsResponse>;

public record TransferAutoTagsToTagsResponse(TransferAutoTagsToTagsResultCode ResultCode);

public enum TransferAutoTagsToTagsResultCode
{
    Success,
    SomeTagsNotApproved
}
