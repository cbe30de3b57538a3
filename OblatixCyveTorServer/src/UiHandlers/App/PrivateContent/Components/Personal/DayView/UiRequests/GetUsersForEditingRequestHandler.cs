/*
 * Lists the users the caller may choose for tag editing in the day view. The handler takes the
 * eligible users from TagEditingUserHelper and maps each one to a ChooseUserForTaggingModel
 * carrying its username, display name and id.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetUsersForEditingRequestHandler : IRequestHandler<GetUsersForEditingRequest,
    GetUsersForEditingResponse>
{
    private readonly TagEditingUserHelper _tagEditingUserHelper;

    public GetUsersForEditingRequestHandler(TagEditingUserHelper tagEditingUserHelper)
    {
        _tagEditingUserHelper = tagEditingUserHelper;
    }

    public async Task<GetUsersForEditingResponse> Handle(GetUsersForEditingRequest request,
        CancellationToken cancellationToken)
    {
        var eligibleUsers = await _tagEditingUserHelper.GetUsersForTagEditingAsync(cancellationToken)
            .ConfigureAwait(false);

        // The user id is sent to the client as a string. ToArray materializes the sequence once,
        // keeping the order the helper returned.
        var chooseUserForEditingViewModel = eligibleUsers.Select(u =>
                new ChooseUserForTaggingModel(u.Username, u.DisplayName, u.UserId.ToString()))
            .ToArray();

        return new GetUsersForEditingResponse(chooseUserForEditingViewModel);
    }
}
