/*
 * Deletes one screenshot, chosen by its device and image reference, through the screenshots
 * service. The request's two values are packed into the thumbnail-deletion model the reports area
 * uses. The handler returns an empty unit once deletion completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    using Shared = global::Oblatix.CyveTor.Shared;

    public class DeleteTimelineScreenshotRequestHandler : Oblatix.CyveTor.Shared.Mediator.IRequestHandler<
        Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DeleteTimelineScreenshotRequest,
        Shared.Unit>
    {
        private readonly ScreenshotsService _screenshotsService;

        public DeleteTimelineScreenshotRequestHandler(ScreenshotsService screenshotsService)
        {
            _screenshotsService = screenshotsService;
        }

        public async Task<Oblatix.CyveTor.Shared.Unit> Handle(
            Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DeleteTimelineScreenshotRequest request,
            CancellationToken cancellationToken)
        {
            // The model is built from the request's environment id and image unchanged. Any lookup
            // of the file therefore happens inside the service.
            await _screenshotsService.DeleteScreenshot(new Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.DeleteThumbnailViewModel(request.EnvironmentId, request.Image), cancellationToken).ConfigureAwait(false);

            return Oblatix.CyveTor.Shared.Unit.Value;
        }
    }
}
