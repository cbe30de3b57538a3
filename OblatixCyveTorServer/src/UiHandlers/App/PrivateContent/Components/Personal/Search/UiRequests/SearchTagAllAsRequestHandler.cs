/*
 * Tags every result of a search in one step. The handler builds a SearchQuery for the current user
 * from the request's search parameters and parses the tag mode. It then hands both to
 * SearchService.TagAllAs, along with the activity, notes, tag combination and billable flag.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;
public class SearchTagAllAsRequestHandler(SearchService searchService, IUserAccessor userAccessor) : IRequestHandler<SearchTagAllAsRequest, Unit>
{
    private readonly IUserAccessor _userAccessor = userAccessor;
    private readonly SearchService _searchService = searchService;

    public async Task<Unit> Handle(SearchTagAllAsRequest request, CancellationToken cancellationToken)
    {
        // The user id is taken from the user accessor rather than the request, so the query always
        // targets the current user.
        var searchQuery = new SearchQuery(
            _userAccessor.User.UserId,
            request.SearchParams.Devices,
            request.SearchParams.TimelineTypes,
            request.SearchParams.From,
            request.SearchParams.To,
            null,
            request.SearchParams.Filter,
            null,
            false);
        // Parsing ignores case; if the string matches no TagMode, the TryParse result is discarded
        // and tagMode keeps the enum's default value.
        Enum.TryParse<TagMode>(request.TagMode, true, out var tagMode);

        await _searchService.TagAllAs(
            searchQuery,
            request.ActivityId,
            request.Notes,
            request.TagCombination,
            request.IsBillable,
            tagMode,
            cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
