/*
 * Builds the set of tags a user may choose from. It resolves the tag-editing user, loads that
 * user's server tag timeline, waits briefly for the Activity report to catch up with the
 * timeline's latest change, reads the approved tag combinations and, if asked, gathers
 * combinations from external tag sources. External sources are read inside a user context scope
 * created for the resolved user. All of these pieces go to AvailableTagsBuilder, keyed by the
 * timeline's publish key. A user without a tag timeline gets AvailableTags.Empty, and none of the
 * later steps run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.ServerTagging.Validation;

namespace Oblatix.CyveTor.Server.ServerTagging.AvailableTagsReading
{
    public class ServerAvailableTagsReader : IAvailableTagsReader
    {
        private readonly ReportService _reportService;
        private readonly ServerTagTimelineService _serverTagTimelineService;
        private readonly IApprovedTagsContainerReader _approvedTagsContainerReader;
        private readonly TagEditingUserHelper _tagEditingUserHelper;
        private readonly TagSourceService _tagSourceService;
        private readonly AvailableTagsBuilder _availableTagsBuilder;
        private readonly IUserContextScopeFactory _userContextScopeFactory;
        private readonly UserContextFactory _userContextFactory;

        public ServerAvailableTagsReader(
            ReportService reportService,
            ServerTagTimelineService serverTagTimelineService,
            IApprovedTagsContainerReader approvedTagsContainerReader,
            TagEditingUserHelper tagEditingUserHelper,
            TagSourceService tagSourceService,
            AvailableTagsBuilder availableTagsBuilder,
            IUserContextScopeFactory userContextScopeFactory,
            UserContextFactory userContextFactory)
        {
            _reportService = reportService;
            _serverTagTimelineService = serverTagTimelineService;
            _approvedTagsContainerReader = approvedTagsContainerReader;
            _tagEditingUserHelper = tagEditingUserHelper;
            _tagSourceService = tagSourceService;
            _availableTagsBuilder = availableTagsBuilder;
            _userContextScopeFactory = userContextScopeFactory;
            _userContextFactory = userContextFactory;
        }

        public async Task<AvailableTags> GetAsync(int? userId, bool includeExternalSources,
            CancellationToken cancellationToken)
        {
            // userId may be null; the helper decides which user that means. The resolved UserId
            // drives the timeline lookup and the user context below, while the approved tags
            // reader is handed the original userId.
            var user = await _tagEditingUserHelper.GetUserForTagEditingAsync(userId, cancellationToken)
                .ConfigureAwait(false);

            // Try to get the tag timeline for given user, return with empty options if not found
            var tagTimeline = await _serverTagTimelineService
                .GetServerTagTimelineAsync(user.UserId, cancellationToken)
                .ConfigureAwait(false);

            // Return empty if tag timeline doesn't exist
            if (tagTimeline == null)
            {
                return AvailableTags.Empty;
            }

            // Wait for report to be computed so timeline will have data
            await WaitForReportAsync(cancellationToken, tagTimeline)
                .ConfigureAwait(false);

            // Get possible enabled combinations
            var approvedTagsContainer = await _approvedTagsContainerReader
                .GetAsync(userId, cancellationToken)
                .ConfigureAwait(false);

            // This stays empty when external sources are not requested, so the builder always
            // receives a non-null array.
            var externalTagSourceRecentTags = Array.Empty<RecentTag>();

            if (includeExternalSources)
            {
                var userContext = await _userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);
                // A using declaration lasts until the end of the if block, so the user context
                // scope covers only the external source read and is disposed right after it.
                using var _ = _userContextScopeFactory.Create(userContext);

                externalTagSourceRecentTags = await GetExternalSourceTagsAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            // The same PublishKey was used for the report wait, so the builder reads the data that
            // the wait was for.
            return await _availableTagsBuilder
                .GetAsync(
                    tagTimeline.PublishKey,
                    approvedTagsContainer,
                    externalTagSourceRecentTags,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// When the timeline has a last change id, this asks the report service to wait for the
        /// Activity report at that sequence, with a five-second timeout. With no last change, it
        /// returns at once.
        /// </summary>
        private async Task WaitForReportAsync(CancellationToken cancellationToken, Timeline tagTimeline)
        {
            // The null-conditional leaves sequence null when GetLastChangeId returns null, instead
            // of throwing.
            var sequence = tagTimeline.GetLastChangeId()?.Sequence;

            if (sequence.HasValue)
            {
                await _reportService.WaitForReportAsync(
                        "Activity",
                        tagTimeline.PublishKey,
                        sequence.Value,
                        TimeSpan.FromSeconds(5),
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns each combination from the tag sources into a RecentTag with its tags and notes,
        /// passing 0 as the third argument for all of them.
        /// </summary>
        private async Task<RecentTag[]> GetExternalSourceTagsAsync(CancellationToken cancellationToken)
        {
            // The async stream is collected with ToArrayAsync first, so the projection below runs
            // over a plain array.
            var tagCombinations = await _tagSourceService
                .GetTagCombinationsAsync(cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);

            return tagCombinations
                .Select(x => RecentTag.Create(x.Tags.ToArray(), x.Notes, 0))
                .ToArray();
        }
    }
}
