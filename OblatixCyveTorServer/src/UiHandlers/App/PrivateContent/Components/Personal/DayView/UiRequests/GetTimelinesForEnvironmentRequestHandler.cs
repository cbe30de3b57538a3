/*
 * Answers the day view's request for one device's timelines by asking TimelinesHandlerService for
 * them and reshaping the result into the response.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetTimelinesForEnvironmentRequestHandler : IRequestHandler<GetTimelinesForEnvironmentRequest,
    GetTimelinesForEnvironmentResponse>
{
    private readonly TimelinesHandlerService _timelinesHandlerService;

    public GetTimelinesForEnvironmentRequestHandler(TimelinesHandlerService timelinesHandlerService)
    {
        _timelinesHandlerService = timelinesHandlerService;
    }

    public async Task<GetTimelinesForEnvironmentResponse> Handle(GetTimelinesForEnvironmentRequest request,
        CancellationToken cancellationToken)
    {
        var result =
            await _timelinesHandlerService.GetTimelinesForEnvironment(request.EnvironmentId, cancellationToken)
                .ConfigureAwait(false);

        // When the service returns null for the device, the handler returns null instead of a
        // response. Otherwise only the whole-hours part of ShiftDayStart is kept, so a day start
        // of 6:30 is sent as 6.
        return result == null
            ? null
            : new GetTimelinesForEnvironmentResponse(result.ShiftDayStart.Hours, result.Users,
                result.ServerTimelineExists);
    }
}
