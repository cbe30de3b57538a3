using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record GetUserClientSettingsRequest : IRequest<GetUserClientSettingsResponse>;

public record GetUserClientSettingsResponse(UserClientSettingsModel ClientSettings);

/// <summary>
/// Whether the user's trackers let tracked data and screenshots be deleted.
/// </summary>
public record UserClientSettingsModel(bool AllowDeleteTrackedDataAndScreenshots);
