/*
 * Uses the same lock-guarded get-or-create pattern as ApprovedTagsCache, but stores built
 * ApprovedTagsContainer objects. Their age limit, in seconds, comes from
 * tagging.approvedTagsContainerCache.maxAge.
 */
using Oblatix.CyveTor.Server.ServerTagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Tags.Validation;
using System;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation
{
    public class ApprovedTagsContainerCache
    {
        private readonly LruCache<string, ApprovedTagsContainer> _tagCombinationCache;
        private readonly object _syncRoot = new object();

        public ApprovedTagsContainerCache(IGlobalAppSettingsSnapshot snapshot)
        {
            _tagCombinationCache = new LruCache<string, ApprovedTagsContainer>
            (
                maxAge: TimeSpan.FromSeconds(snapshot.Get<int>("tagging.approvedTagsContainerCache.maxAge"))
            );
        }

        /// <summary>
        /// The tuple's tagCombinations is not read here; only cacheKey matters, since
        /// createContainer captures whatever it needs.
        /// </summary>
        public ApprovedTagsContainer GetOrCreate(
            (string cacheKey, string[] tagCombinations) tagCombinationsWithHash,
            Func<ApprovedTagsContainer> createContainer)
        {
            ApprovedTagsContainer approvedTagsContainerCacheItem;

            var key = tagCombinationsWithHash.cacheKey;

            lock (_syncRoot)
            {
                if (_tagCombinationCache.TryGetValue(key, out approvedTagsContainerCacheItem))
                {
                    return approvedTagsContainerCacheItem;
                }

                // createContainer runs inside this lock. When it comes from ApprovedTagsService,
                // it takes ApprovedTagsCache's separate lock, so on that path the container lock
                // is held first and the tags lock second.
                approvedTagsContainerCacheItem = createContainer();

                _tagCombinationCache.Add(key, approvedTagsContainerCacheItem);
            }

            return approvedTagsContainerCacheItem;
        }
    }
}
