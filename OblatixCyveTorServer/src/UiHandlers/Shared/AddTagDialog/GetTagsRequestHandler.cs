/*
 * Answers the add-tag dialog's tag query by reading the user's available tags, optionally
 * including external sources. It reshapes them into a response of server tags, recent-tag models
 * and the billable label.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

namespace Oblatix.CyveTor.Server.UiHandlers.Shared.AddTagDialog;

public class GetTagsRequestHandler : IRequestHandler<GetTagsRequest, GetTagsResponse>
{
    private readonly IAvailableTagsReader _availableTagsReader;

    public GetTagsRequestHandler(IAvailableTagsReader availableTagsReader)
    {
        _availableTagsReader = availableTagsReader;
    }

    public async Task<GetTagsResponse> Handle(GetTagsRequest request, CancellationToken cancellationToken)
    {
        var availableTags =
            await _availableTagsReader
                .GetAsync(request.UserId, request.IncludeExternalSources, cancellationToken)
                .ConfigureAwait(false);

        return new GetTagsResponse(
            availableTags.ServerTags,
            availableTags.Tags.Select(RecentTagModel.Create).ToArray(),
            availableTags.BillableLabel
        );
    }
}
