/*
 * Defines a parameterless UI request needing view access, whose response lists devices as name and
 * id pairs.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.DevicePicker;

[UiRequest(UiRequestAccess.View)]
public record GetDevicesForUserRequest : IRequest<GetDevicesForUserResponse>;

public record GetDevicesForUserResponse(DeviceModel[] Devices);

public record DeviceModel(string Name, string Id);
