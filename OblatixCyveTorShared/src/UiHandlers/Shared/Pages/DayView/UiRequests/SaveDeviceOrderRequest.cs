using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The order of the devices in the day view and which are shown, for the current user or, as
/// the one who edits their tags, for another (UserId).
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SaveDeviceOrderRequest(int? UserId, DeviceOrderModel[] SaveDeviceOrderViewModel) : IRequest<Unit>;

public record DeviceOrderModel(string EnvironmentId, bool IsVisible);
