/*
 * Deletes every search result that matches the user's search parameters. The request's devices,
 * timeline types, date range and filter are used to build a query for the current user, and that
 * query is passed to the search service's delete-all operation.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public class SearchDeleteAllRequestHandler : IRequestHandler<SearchDeleteAllRequest, Unit>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;

    public SearchDeleteAllRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
    }

    public async Task<Unit> Handle(SearchDeleteAllRequest request, CancellationToken cancellationToken)
    {
        // The sixth, eighth and ninth query values are left at their defaults. In the search
        // handler those slots carry the maximum end time, the maximum count and the untagged-only
        // flag, so none of these narrow what is deleted here.
        await _searchService
            .DeleteAllAsync(
                new SearchQuery(
                    _userAccessor.User.UserId,
                    request.SearchParams.Devices,
                    request.SearchParams.TimelineTypes,
                    request.SearchParams.From,
                    request.SearchParams.To,
                    default,
                    request.SearchParams.Filter,
                    default,
                    default),
                1000,
                cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
