/*
 * A field-less UI request needing view access; its response carries one flag,
 * CanEditAsAnotherUser.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record GetCanEditAsAnotherUserRequest : IRequest<GetCanEditAsAnotherUserResponse>;

public record GetCanEditAsAnotherUserResponse(bool CanEditAsAnotherUser);
