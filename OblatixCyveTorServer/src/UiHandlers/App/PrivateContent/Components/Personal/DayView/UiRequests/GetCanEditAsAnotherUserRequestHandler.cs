/*
 * Tells the day view whether the signed-in user can edit tags on behalf of someone else. It asks
 * the tag-editing helper for the users available for that, and answers true when at least one is
 * returned and false when the list is empty.
 */
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class GetCanEditAsAnotherUserRequestHandler : IRequestHandler<GetCanEditAsAnotherUserRequest, GetCanEditAsAnotherUserResponse>
    {
        private readonly TagEditingUserHelper _tagEditingUserHelper;

        public GetCanEditAsAnotherUserRequestHandler(TagEditingUserHelper tagEditingUserHelper)
        {
            _tagEditingUserHelper = tagEditingUserHelper;
        }

        public async Task<GetCanEditAsAnotherUserResponse> Handle(GetCanEditAsAnotherUserRequest request, CancellationToken cancellationToken)
        {
            var users = await _tagEditingUserHelper.GetUsersForTagEditingAsync(cancellationToken);

            // Only whether the list has any entries matters. The users themselves are not sent
            // back to the client.
            return users.Any() ? new GetCanEditAsAnotherUserResponse(true) : new GetCanEditAsAnotherUserResponse(false);
        }
    }
}
