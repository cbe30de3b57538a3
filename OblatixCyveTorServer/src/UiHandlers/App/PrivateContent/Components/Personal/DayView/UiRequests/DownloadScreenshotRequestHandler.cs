/*
 * Fetches a screenshot's image stream for download. Only the file name at the end of the request
 * URL is passed to the screenshots controller helper. An error reported with a status code becomes
 * an exception. A returned stream is wrapped in a file-stream response, and any other outcome
 * throws an image-not-found exception.
 */
using Oblatix.CyveTor.Server.Controllers.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class DownloadScreenshotRequestHandler : IRequestHandler<
        Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DownloadScreenshotRequest,
        FileStreamResponse>
    {
        private readonly ScreenshotsControllerHelper _screenshotsControllerHelper;

        public DownloadScreenshotRequestHandler(ScreenshotsControllerHelper screenshotsControllerHelper)
        {
            _screenshotsControllerHelper = screenshotsControllerHelper;
        }

        public async Task<FileStreamResponse> Handle(
            Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DownloadScreenshotRequest request,
            CancellationToken cancellationToken)
        {
            // Dropping everything after the first '?' and then taking the last path segment turns
            // ".../shots/a1.jpg?size=2" into "a1.jpg".
            var res = await _screenshotsControllerHelper.GetImageStream(request.EnvironmentId, Path.GetFileName(request.Url.Split('?')[0]), cancellationToken) ;

            if (!string.IsNullOrEmpty(res.Error?.ErrorMessage))
            {
                // An error message without a status code does not throw here. Control then falls
                // through to the stream check, which may still return an image.
                if (res.Error.StatusCode != null)
                {
                    throw new InvalidOperationException(res.Error.ErrorMessage);
                }
            }

            if (res.ImageStream != null)
            {
                return new FileStreamResponse(res.ImageStream);
            }
 
            throw new InvalidOperationException("Image not found");
        }
    }
}
