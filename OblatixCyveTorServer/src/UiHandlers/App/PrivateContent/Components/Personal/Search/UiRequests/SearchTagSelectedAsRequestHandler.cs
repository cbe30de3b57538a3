/*
 * Tags a chosen set of time intervals for the current user. Each requested interval is mapped to
 * an Interval<DateTimeOffset>, and the intervals are passed with the activity, notes, tag
 * combination, billable flag and parsed tag mode to SearchService.TagSelectedAs.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;
public class SearchTagSelectedAsRequestHandler(IUserAccessor userAccessor, SearchService searchService) : IRequestHandler<SearchTagSelectedAsRequest, Unit>
{
    private readonly IUserAccessor _userAccessor = userAccessor;
    private readonly SearchService _searchService = searchService;

    public async Task<Unit> Handle(SearchTagSelectedAsRequest request, CancellationToken cancellationToken)
    {
        // Select is lazy, so the intervals are built only when TagSelectedAs enumerates them.
        var intervals = request.TimeIntervals.Select(ti =>
                new Interval<DateTimeOffset>(
                    ti.Start,
                    ti.End));

        // A cancelled request stops here, before any tagging starts.
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike the tag-all handler, Enum.Parse here throws when the tag mode string, compared
        // without case, matches no TagMode, so no default is used.
        await _searchService.TagSelectedAs(
                _userAccessor.User.UserId,
                request.ActivityId,
                request.Notes,
                request.TagCombination,
                request.IsBillable,
                Enum.Parse<TagMode>(request.TagMode, true),
                intervals,
                cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
