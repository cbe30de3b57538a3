/*
 * Adapts ServerTagTimelineService to ITagTimelineReader by reading the timeline of whichever user
 * IUserAccessor reports at call time, so callers need not pass a user id.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.ServerTagging
{
    public class TagTimelineReader : ITagTimelineReader
    {
        private readonly ServerTagTimelineService _serverTagTimelineService;
        private readonly IUserAccessor _userAccessor;

        public TagTimelineReader(ServerTagTimelineService serverTagTimelineService, IUserAccessor userAccessor)
        {
            _serverTagTimelineService = serverTagTimelineService;
            _userAccessor = userAccessor;
        }

        /// <summary>
        /// The user is read on each call rather than captured in the constructor, because this
        /// reader is registered as a single instance and serves many users. The result can be null
        /// when the user has no tag timeline.
        /// </summary>
        public async Task<Timeline> GetTagTimelineAsync(CancellationToken cancellationToken)
        {
            return await _serverTagTimelineService
                .GetServerTagTimelineAsync(
                    _userAccessor.User.UserId,
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
