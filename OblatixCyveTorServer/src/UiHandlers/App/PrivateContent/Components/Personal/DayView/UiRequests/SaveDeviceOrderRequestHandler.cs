/*
 * Stores the order and visibility of the devices shown in the day view, either as the shared
 * default list or as a list for one user. Handle first checks that the caller may edit for
 * request.UserId and rejects any item without an EnvironmentId. It then reads the current
 * environment display settings from a snapshot and builds the new list. Finally it writes the list
 * back through an updater that is committed last.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class SaveDeviceOrderRequestHandler : IRequestHandler<SaveDeviceOrderRequest, Unit>
{
    private readonly TagEditingUserHelper _tagEditingUserHelper;
    private readonly GlobalAppSettings _globalAppSettings;

    public SaveDeviceOrderRequestHandler(TagEditingUserHelper tagEditingUserHelper, GlobalAppSettings globalAppSettings)
    {
        _tagEditingUserHelper = tagEditingUserHelper;
        _globalAppSettings = globalAppSettings;
    }

    public async Task<Unit> Handle(SaveDeviceOrderRequest request, CancellationToken cancellationToken)
    {
        await _tagEditingUserHelper.AssertUserForTagEditingAsync(request.UserId, cancellationToken).ConfigureAwait(false);

        if (request.SaveDeviceOrderViewModel.Any(e => string.IsNullOrEmpty(e.EnvironmentId)))
        {
            throw new ArgumentException("EnvironmentId must have a value.");
        }

        var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var environmentDisplaySettings = globalAppSettingsSnapshot.GetEnvironmentDisplay();

        // Items keep the request's order. A visible device gets no visibility value, and a hidden
        // one gets Hidden.
        var newEnvironmentDisplayItems = request.SaveDeviceOrderViewModel.Select(d =>
            new EnvironmentDisplayItem(d.EnvironmentId,
                d.IsVisible ? (EnvironmentVisibility?)null : EnvironmentVisibility.Hidden)).ToArray();

        using var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);

        // With no UserId, the default Environments list is replaced and OtherUsers is carried over
        // unchanged.
        if (request.UserId == null)
        {
            updater.SetEnvironmentDisplay(new EnvironmentDisplaySettings(newEnvironmentDisplayItems,
                environmentDisplaySettings?.OtherUsers));
        }
        else
        {
            // Any stored entry for this user is dropped and the new one is appended, so repeated
            // saves for a user replace its entry instead of adding another. When nothing was
            // stored yet, the list holds only the new entry. The default Environments list is kept
            // as it was.
            var clientsForOtherUsers = environmentDisplaySettings?.OtherUsers
                    ?.Where(e => e.UserId != request.UserId)
                    .Append(new EnvironmentDisplaySettingsForOtherUsers(newEnvironmentDisplayItems, request.UserId.Value))
                ?? [new EnvironmentDisplaySettingsForOtherUsers(newEnvironmentDisplayItems, request.UserId.Value)];

            updater.SetEnvironmentDisplay(new EnvironmentDisplaySettings(environmentDisplaySettings?.Environments,
                clientsForOtherUsers.ToArray()));
        }
        
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
