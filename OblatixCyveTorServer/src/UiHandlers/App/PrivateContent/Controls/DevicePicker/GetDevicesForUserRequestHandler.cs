/*
 * Builds the device picker list for the current user. It loads every environment device record
 * keyed by environment id, all timelines, and the current system environment. It keeps the
 * timelines owned by the caller, one per environment, and names each device through the view
 * helper. The helper is given a fallback that builds a display name from the matching device
 * record.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.DevicePicker;

public class GetDevicesForUserRequestHandler : IRequestHandler<GetDevicesForUserRequest, GetDevicesForUserResponse>
{
	private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;

	private readonly ITimelineService _timelineService;

	private readonly IUserAccessor _userAccessor;

	private readonly GlobalAppSettings _globalAppSettings;

	private readonly TimelinesViewHelper _timelinesViewHelper;

	public GetDevicesForUserRequestHandler(
		TimelineEnvironmentDatabase timelineEnvironmentDatabase,
		IUserAccessor userAccessor,
		ITimelineService timelineService,
		GlobalAppSettings globalAppSettings,
		TimelinesViewHelper timelinesViewHelper)
	{
		_timelineEnvironmentDatabase = timelineEnvironmentDatabase;
		_userAccessor = userAccessor;
		_timelineService = timelineService;
		_globalAppSettings = globalAppSettings;
		_timelinesViewHelper = timelinesViewHelper;
	}

	public async Task<GetDevicesForUserResponse> Handle(GetDevicesForUserRequest request, CancellationToken cancellationToken)
	{
		var environmentDevices = await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken);
		// ToDictionary throws if two device records share an environment id, so those ids must be
		// unique.
		var devices = environmentDevices.ToDictionary(t => t.Environment.EnvironmentId);
		var timelines = await _timelineService.GetTimelinesAsync(cancellationToken);
		var environment = _globalAppSettings.GetSnapshot().GetCurrentSystemEnvironment();

		// DistinctBy keeps the first owned timeline for each environment. The name lambda is
		// evaluated only if the helper calls it, and GetValueOrDefault passes null when no device
		// record exists for that environment.
		var deviceModels = timelines.Where(t => t.OwnerId == _userAccessor.User.UserId).DistinctBy(t => t.EnvironmentId).Select(t => new DeviceModel(_timelinesViewHelper.GetDeviceName(t.EnvironmentId, environment.EnvironmentId, () => t.GetDeviceDisplayName(devices.GetValueOrDefault(t.EnvironmentId))), t.EnvironmentId)).ToArray();
		return new GetDevicesForUserResponse(deviceModels);
	}
}
