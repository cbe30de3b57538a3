/*
 * Answers the day view's request for one device's screenshots over a time range. Handle turns the
 * request's From and To into optional DateTimeOffset bounds and passes them to ScreenshotsService
 * with the device id and UpdatedAfterTimestamp. It then copies the device id, screenshots and
 * timestamp of the service's result into the response.
 */
using Oblatix.CyveTor.Server.Controllers.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetScreenshotsForDayRequestHandler : IRequestHandler<GetScreenshotsForDayRequest,
    GetScreenshotsForDayResponse>
{
    private readonly ScreenshotsControllerHelper _screenshotsControllerHelper;
    private readonly ScreenshotsService _screenshotsService;

    public GetScreenshotsForDayRequestHandler(ScreenshotsControllerHelper screenshotsControllerHelper,
        ScreenshotsService screenshotsService)
    {
        _screenshotsControllerHelper = screenshotsControllerHelper;
        _screenshotsService = screenshotsService;
    }

    public async Task<GetScreenshotsForDayResponse> Handle(GetScreenshotsForDayRequest request,
        CancellationToken cancellationToken)
    {
        // A bound of 0 becomes null, which leaves that end of the range open. Any other value is
        // converted with the request's Offset, and the same Offset serves both bounds.
        var to = request.To != 0 ? JsonHelper.FromJsonDateTime(request.To, request.Offset) : (DateTimeOffset?)null;
        var from = request.From != 0 ? JsonHelper.FromJsonDateTime(request.From, request.Offset) : (DateTimeOffset?)null;

        // The helper's GetScreenshots is passed as a method group, so the service decides when to
        // call it.
        var result = await _screenshotsService.GetScreenshotsForDay(request.EnvironmentId,
            from,
            to,
            request.UpdatedAfterTimestamp,
            _screenshotsControllerHelper.GetScreenshots,
            cancellationToken).ConfigureAwait(false);

        return new GetScreenshotsForDayResponse(result.EnvironmentId, result.Screenshots, result.Timestamp);
    }
}
