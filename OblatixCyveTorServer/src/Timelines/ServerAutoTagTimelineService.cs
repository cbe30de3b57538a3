/*
 * Gets an auto-tag timeline for the current user from the shared server service. When no existing
 * one is found, it creates one for the current system environment from the settings, with no
 * properties.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using SharedServerAutoTagTimelineService = Oblatix.CyveTor.Shared.ServerTagging.ServerAutoTagTimelineService;

namespace Oblatix.CyveTor.Server.Timelines;

/// <summary>
/// Serves IAutoTagTimelineService through the shared server service, acting for the user in the
/// current context.
/// </summary>
public class ServerAutoTagTimelineService(SharedServerAutoTagTimelineService serverAutoTagTimelineService, IUserAccessor userAccessor, GlobalAppSettings globalAppSettings) : IAutoTagTimelineService
{
	public async Task<Timeline> CreateAutoTagTimelineAsync(CancellationToken cancellationToken)
	{
		var user = userAccessor.User;
		// Reuses the user's existing auto-tag timeline when one is found with Modify access, and
		// creates one only otherwise.
		return await serverAutoTagTimelineService.GetAutoTagTimelineAsync(user.UserId, Operation.EditTimelines, cancellationToken).ConfigureAwait(false)
			?? await serverAutoTagTimelineService.CreateServerAutoTagTimelineAsync(user, globalAppSettings.GetSnapshot(null, false).GetCurrentSystemEnvironment(), Array.Empty<TimelineProperty>(), cancellationToken).ConfigureAwait(false);
	}
}
