using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The users whose tags the current user may edit.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetUsersForEditingRequest : IRequest<GetUsersForEditingResponse>;

public record GetUsersForEditingResponse(ChooseUserForTaggingModel[] Users);

public record ChooseUserForTaggingModel(string Username, string DisplayName, string UserId);
