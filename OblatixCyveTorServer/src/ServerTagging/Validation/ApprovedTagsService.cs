/*
 * Turns a user's tag combination strings into an ApprovedTagsContainer through two cache levels.
 * The container cache is checked first. Only on a miss are the strings parsed, through the
 * approved tags cache, and built into a container. Both levels use the same cacheKey.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.Tags.Validation;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation
{
    public class ApprovedTagsService
    {
        private readonly ApprovedTagsContainerCache _approvedTagsContainerCache;
        private readonly ApprovedTagsCache _approvedTagsCache;

        public ApprovedTagsService(ApprovedTagsContainerCache approvedTagsContainerCache, ApprovedTagsCache approvedTagsCache)
        {
            _approvedTagsContainerCache = approvedTagsContainerCache;
            _approvedTagsCache = approvedTagsCache;
        }

        public ApprovedTagsContainer GetApprovedTagsContainer(
            (string cacheKey, string[] tagCombinations) tagCombinationsWithHash)
        {
            return _approvedTagsContainerCache.GetOrCreate(tagCombinationsWithHash,
                () => ApprovedTagsContainer.Build(GetApprovedTags(tagCombinationsWithHash)));
        }

        private ApprovedTag[] GetApprovedTags(
            (string cacheKey, string[] tagCombinations) tagCombinationsWithHash)
        {
            // Strings for which ApprovedTag.Parse returns null are dropped. For example, three
            // combinations with one unparseable give a two-element array.
            return _approvedTagsCache.GetOrCreate(tagCombinationsWithHash,
                c => c.Select(ApprovedTag.Parse).Where(x => x != null).ToArray());
        }
    }
}
