/*
 * Answers a request for all timelines by passing its filters to the timelines service and copying
 * the shift day start and per-user results into the response.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.ServerUiRequests.TimelinesAll;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimelinesAll
{
    public class GetAllTimelinesRequestHandler : IRequestHandler<GetAllTimelinesRequest, GetAllTimelinesResponse>
    {
        private readonly TimelinesHandlerService _timelinesHandlerService;

        public GetAllTimelinesRequestHandler(TimelinesHandlerService timelinesHandlerService)
        {
            _timelinesHandlerService = timelinesHandlerService;
        }

        public async Task<GetAllTimelinesResponse> Handle(GetAllTimelinesRequest request, CancellationToken cancellationToken)
        {
            // A null TimelineTypes becomes an empty collection, so the service never gets null for
            // it, while UserIds and Date pass through unchanged.
            var timelinesResult = await _timelinesHandlerService.GetTimelines(request.TimelineTypes ?? [], request.TeamId, request.UserIds, request.Date, cancellationToken).ConfigureAwait(false);
            return new GetAllTimelinesResponse(timelinesResult.ShiftDayStart, timelinesResult.Users);
        }
    }
}
