/*
 * Deletes the activities that the user picked in the search results, acting for the current user
 * and not for any user id taken from the request.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public class SearchDeleteSelectedRequestHandler : IRequestHandler<SearchDeleteSelectedRequest, Unit>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;

    public SearchDeleteSelectedRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
    }

    public async Task<Unit> Handle(SearchDeleteSelectedRequest request, CancellationToken cancellationToken)
    {
        // If the token is already cancelled, an OperationCanceledException is thrown here, before
        // any delete call is made.
        cancellationToken.ThrowIfCancellationRequested();

        // It takes the same fixed 1000 as the delete-all handler.
        await _searchService
            .DeleteSelectedAsync(_userAccessor.User.UserId, request.Activities, 1000, cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
