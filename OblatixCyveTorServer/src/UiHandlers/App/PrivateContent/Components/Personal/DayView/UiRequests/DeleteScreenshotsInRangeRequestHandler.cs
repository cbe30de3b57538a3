/*
 * Deletes the screenshots that fall inside the selected ranges of the given timelines. Each
 * selection's start and end are copied into a shared interval. The array and the timeline keys are
 * then passed to the screenshots service, and an empty unit result is returned once it finishes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    using Shared = global::Oblatix.CyveTor.Shared;

    public class DeleteScreenshotsInRangeRequestHandler : Oblatix.CyveTor.Shared.Mediator.IRequestHandler<Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DeleteScreenshotsInRangeRequest, Oblatix.CyveTor.Shared.Unit>
    {
        private readonly ScreenshotsService _screenshotsService;

        public DeleteScreenshotsInRangeRequestHandler(ScreenshotsService screenshotsService)
        {
            _screenshotsService = screenshotsService;
        }

        public async Task<Oblatix.CyveTor.Shared.Unit> Handle(Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests.DeleteScreenshotsInRangeRequest request, CancellationToken cancellationToken)
        {
            // Start and end are copied as they are, with no time-zone or unit conversion here. The
            // service receives the same long values the client sent.
            await _screenshotsService.DeleteScreenshotsInRange(request.Selections.Select(s => Shared.Intervals.Interval.Create(s.Start, s.End)).ToArray(), request.TimelineKeys, cancellationToken).ConfigureAwait(false);

            return Shared.Unit.Value;
        }
    }
}
