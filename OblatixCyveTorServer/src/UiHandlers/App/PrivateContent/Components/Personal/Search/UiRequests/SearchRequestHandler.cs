/*
 * Runs a search for the current user and returns the results as an async sequence of response
 * items. The query is built from the request's parameters, and the maximum count defaults when it
 * is missing. The translation is fetched first, then the query, the wait-for-report flag and the
 * translation go to the search service.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public class SearchRequestHandler : IRequestHandler<SearchRequest, IAsyncEnumerable<SearchResponseItem>>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;
    private readonly TranslationCache _translationCache;

    public SearchRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService,
        TranslationCache translationCache)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
        _translationCache = translationCache;
    }

    public async Task<IAsyncEnumerable<SearchResponseItem>> Handle(SearchRequest request, CancellationToken cancellationToken)
    {
        var searchQuery = new SearchQuery(
            _userAccessor.User.UserId,
            request.Params.Devices,
            request.Params.TimelineTypes,
            request.Params.From,
            request.Params.To,
            request.Params.MaxEndTime,
            request.Params.Filter,
            request.Params.MaxCount ?? 100,
            request.Params.OnlyUntagged);


        // The translation is awaited here, before the search begins, so it is ready when the
        // search runs.
        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);

        // The sequence is returned as it is and is not enumerated in this handler, and the
        // cancellation token goes to the search too.
        return _searchService.SearchAsync(searchQuery, request.Params.WaitForReport, translation, cancellationToken);
    }
}
