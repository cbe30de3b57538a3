/*
 * Answers whether the day view should load timelines beyond the ones it already shows. The handler
 * passes the client's known timeline keys to the shared timelines view helper for either the
 * requested user or the signed-in user, and wraps the helper's result in the response unchanged.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class CheckForNewTimelinesRequestHandler : IRequestHandler<CheckForNewTimelinesRequest, CheckForNewTimelinesResponse>
    {
        private readonly TimelinesViewHelper _timelinesViewHelper;
        private readonly IUserAccessor _userAccessor;

        public CheckForNewTimelinesRequestHandler(TimelinesViewHelper timelinesViewHelper, IUserAccessor userAccessor)
        {
            _timelinesViewHelper = timelinesViewHelper;
            _userAccessor = userAccessor;
        }

        public async Task<CheckForNewTimelinesResponse> Handle(CheckForNewTimelinesRequest request, CancellationToken cancellationToken)
        {
            // When the request names no user, the signed-in user's id is used and the flag is
            // false; a given UserId both picks whose timelines are checked and sets the flag to
            // true.
            var result = await _timelinesViewHelper.CheckForNewTimelines(
                request.ExistingTimelineKeys, request.UserId ?? _userAccessor.User.UserId, request.UserId != null, cancellationToken).ConfigureAwait(false);
            return new CheckForNewTimelinesResponse(result);
        }
    }
}
