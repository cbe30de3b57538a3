/*
 * Produces thumbnails for a request's screenshot URLs in one environment by handing them to the
 * screenshots service, together with the controller helper's thumbnail generator, and returning
 * the environment, screenshots and timestamp the service reports.
 */
using Oblatix.CyveTor.Server.Controllers.Shared;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    /// <summary>
    /// Both collaborators come in through the constructor and are kept in read-only fields, so
    /// every request to one handler instance uses the same helper and service.
    /// </summary>
    public class GenerateTimelineThumbnailsRequestHandler : IRequestHandler<GenerateTimelineThumbnailsRequest, GenerateTimelineThumbnailsResponse>
    {
        private readonly ScreenshotsControllerHelper _screenshotsControllerHelper;
        private readonly ScreenshotsService _screenshotsService;

        public GenerateTimelineThumbnailsRequestHandler(ScreenshotsControllerHelper screenshotsControllerHelper, ScreenshotsService screenshotsService)
        {
            _screenshotsControllerHelper = screenshotsControllerHelper;
            _screenshotsService = screenshotsService;
        }

        /// <summary>
        /// The helper's GenerateThumbnail is passed as the callback, so the service decides which
        /// URLs need a thumbnail and when.
        /// </summary>
        public async Task<GenerateTimelineThumbnailsResponse> Handle(GenerateTimelineThumbnailsRequest request, CancellationToken cancellationToken)
        {
            // The method group captures the injected helper, so each callback runs against that
            // instance; the request's cancellation token is handed to the service unchanged.
            var screenshotList = await _screenshotsService.GenerateThumbnails(request.Urls, request.EnvironmentId, _screenshotsControllerHelper.GenerateThumbnail, cancellationToken).ConfigureAwait(false);

            // The service result is copied into the response field by field.
            return new GenerateTimelineThumbnailsResponse(screenshotList.EnvironmentId, screenshotList.Screenshots, screenshotList.Timestamp);
        }
    }
}
