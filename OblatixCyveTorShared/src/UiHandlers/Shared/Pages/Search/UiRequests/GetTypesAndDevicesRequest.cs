using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// The timeline types and devices of the current user's timelines, and whether this server's own
/// device is among them.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetTypesAndDevicesRequest : IRequest<GetTypesAndDevicesResponse>;

public record GetTypesAndDevicesResponse(string[] Types, SearchEnvironment[] Devices, bool CanDelete);

public record SearchOptions(string[] TimelineTypes, SearchEnvironment[] Devices, bool ThisDeviceIsInEnvironments);

public record SearchEnvironment(string EnvironmentId, string Name);
