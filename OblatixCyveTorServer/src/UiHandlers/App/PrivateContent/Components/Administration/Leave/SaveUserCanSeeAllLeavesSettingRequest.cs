/*
 * Stores the global setting that decides whether users may see other users' leaves. After the
 * caller is checked for the ConfigureLeaveOfAbsence operation, Handle opens a global-scope
 * settings updater, sets the flag and commits it. The updater is disposed when Handle ends.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave;

[UiRequest(UiRequestAccess.Modify)]
public record SaveUserCanSeeAllLeavesSettingRequest(bool Enabled) : IRequest;

public class SaveUserCanSeeAllLeavesSettingRequestHandler : IRequestHandler<SaveUserCanSeeAllLeavesSettingRequest>
{
	private readonly GlobalAppSettings _appSettings;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public SaveUserCanSeeAllLeavesSettingRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_appSettings = appSettings;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(SaveUserCanSeeAllLeavesSettingRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureLeaveOfAbsence);

		// The global-scope updater is used even when other settings might be per tenant.
		using var updater = await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);

		updater.SetUsersCanSeeOtherUsersLeaves(request.Enabled);

		// The commit is given CancellationToken.None, so once the flag is set, a cancelled request
		// does not abandon the write.
		await updater.CommitAsync(CancellationToken.None);

		return Unit.Value;
	}
}
