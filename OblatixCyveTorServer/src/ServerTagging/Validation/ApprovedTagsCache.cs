/*
 * Caches parsed approved tag arrays under a caller-supplied key in an LRU cache whose entry age
 * limit, in seconds, comes from the setting tagging.approvedTagsCache.maxAge. Lookup, creation and
 * insertion all happen under one lock. Concurrent callers with the same key therefore build the
 * value once, but all callers wait while createValue runs.
 */
using Oblatix.CyveTor.Server.ServerTagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Tags.Validation;
using System;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation
{
    public class ApprovedTagsCache
    {
        private readonly LruCache<string, ApprovedTag[]> _approvedTagsCache;
        private readonly object _syncRoot = new object();

        public ApprovedTagsCache(IGlobalAppSettingsSnapshot snapshot)
        {
            _approvedTagsCache = new LruCache<string, ApprovedTag[]>
            (
                maxAge: TimeSpan.FromSeconds(snapshot.Get<int>("tagging.approvedTagsCache.maxAge"))
            );
        }

        public ApprovedTag[] GetOrCreate(
            (string cacheKey, string[] tagCombinations) tagCombinationsWithHash,
            Func<string[], ApprovedTag[]> createValue)
        {
            ApprovedTag[] approvedTagsCacheItem;

            var key = tagCombinationsWithHash.cacheKey;

            lock (_syncRoot)
            {
                if (_approvedTagsCache.TryGetValue(key, out approvedTagsCacheItem))
                {
                    return approvedTagsCacheItem;
                }

                // Only the tagCombinations half of the tuple reaches createValue, and cacheKey
                // alone decides hits. Two different lists sent with the same key share one entry.
                approvedTagsCacheItem = createValue(tagCombinationsWithHash.tagCombinations);

                _approvedTagsCache.Add(key, approvedTagsCacheItem);
            }

            return approvedTagsCacheItem;
        }
    }
}
