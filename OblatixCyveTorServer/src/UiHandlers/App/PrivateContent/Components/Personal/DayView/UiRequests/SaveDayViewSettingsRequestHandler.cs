/*
 * Saves the day view's timeline selection type and time snap in minutes into the global
 * application settings.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class SaveDayViewSettingsRequestHandler : IRequestHandler<SaveDayViewSettingsRequest, Unit>
{
    private readonly GlobalAppSettings _globalAppSettings;

    public SaveDayViewSettingsRequestHandler(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    public async Task<Unit> Handle(SaveDayViewSettingsRequest request, CancellationToken cancellationToken)
    {
        // The using declaration disposes the updater when Handle ends, which is after the commit
        // has been awaited.
        using var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);

        // Only the two request values are filled in. Any other DayViewSettings property keeps its
        // default in this new object.
        var dayViewSettings = new DayViewSettings
        {
            TimelineSelectionType = request.TimelineSelectionType,
            TimeSnapInMinutes = request.TimeSnapInMinutes
        };
        updater.SetDayViewSettings(dayViewSettings);

        await updater.CommitAsync(cancellationToken)
            .ConfigureAwait(false);

        return Unit.Value;
    }
}
