/*
 * Supplies the approved tags container for a user. The tag-editing helper resolves the possibly
 * null userId to a user. The tag combination list service returns that user's combinations
 * together with a cache key. ApprovedTagsService then builds a container from them, reusing the
 * cached result when the key is already known.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Shared.Tags.Validation;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation
{
    public class ServerApprovedTagsContainerReader : IApprovedTagsContainerReader
    {
        private readonly TagEditingUserHelper _tagEditingUserHelper;
        private readonly TagCombinationListService _tagCombinationListService;
        private readonly ApprovedTagsService _approvedTagsService;

        public ServerApprovedTagsContainerReader(
            TagEditingUserHelper tagEditingUserHelper,
            TagCombinationListService tagCombinationListService,
            ApprovedTagsService approvedTagsService)
        {
            _tagEditingUserHelper = tagEditingUserHelper;
            _tagCombinationListService = tagCombinationListService;
            _approvedTagsService = approvedTagsService;
        }

        public async Task<ApprovedTagsContainer> GetAsync(int? userId, CancellationToken cancellationToken)
        {
            var user = await _tagEditingUserHelper
                .GetUserForTagEditingAsync(userId, cancellationToken)
                .ConfigureAwait(false);

            // Both UserId and Username are passed. The cacheKey in the returned tuple decides
            // reuse in both validation caches, so it must change whenever the combinations do.
            var tagCombinationsWithHash = await _tagCombinationListService
                .GetUserTagCombinationsAsync(user.UserId, user.Username, cancellationToken)
                .ConfigureAwait(false);

            return _approvedTagsService
                .GetApprovedTagsContainer(tagCombinationsWithHash);
        }
    }
}
