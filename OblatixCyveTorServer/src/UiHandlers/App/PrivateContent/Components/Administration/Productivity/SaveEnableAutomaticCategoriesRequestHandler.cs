/*
 * Switches automatic category assignment on or off and resets the related data. After the
 * ManageProductivityAndCategories check, Handle clears the recorded WebCat error and pauses the
 * assignment scheduler. While paused, it deletes all existing assignments and rewrites the
 * settings: the enabled flag, the automatic categories when disabling, and the custom categories
 * in both cases. Settings go through the default updater when multitenancy is enabled and through
 * the global scope otherwise. Once the pause is released, enabling schedules a run one second
 * later and disabling stops the scheduler for the tenant.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

public class SaveEnableAutomaticCategoriesRequestHandler : IRequestHandler<SaveEnableAutomaticCategoriesRequest>
{
	private readonly GlobalAppSettings _appSettings;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	private readonly CategoriesAutomaticAssignmentScheduler _scheduler;
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
	private readonly WebCatServiceStatus _webCatServiceStatus;

	public SaveEnableAutomaticCategoriesRequestHandler(
		GlobalAppSettings appSettings,
		IAuthorizationTokenAccessor authorizationTokenAccessor,
		CategoriesAutomaticAssignmentScheduler scheduler,
		IMultitenancySettings multitenancySettings,
		AssignmentUpdaterFactory assignmentUpdaterFactory,
		WebCatServiceStatus webCatServiceStatus)
	{
		_appSettings = appSettings;
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_scheduler = scheduler;
		_multitenancySettings = multitenancySettings;
		_assignmentUpdaterFactory = assignmentUpdaterFactory;
		_webCatServiceStatus = webCatServiceStatus;
	}

	public async Task<Unit> Handle(SaveEnableAutomaticCategoriesRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageProductivityAndCategories);

		// Resets the recorded WebCat error before the new setting takes effect.
		_webCatServiceStatus.Error = null;

		// Both updates run inside the pause, which is released when this using block ends.
		// Scheduling or stopping happens only afterwards.
		using (await _scheduler.PauseAsync().ConfigureAwait(false))
		{
			using (var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false))
			{
				// Existing assignments are deleted and committed first, whether the request
				// enables or disables.
				assignmentUpdater.DeleteAll();
				await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}

			// With multitenancy off, settings are written to the global scope. Otherwise the
			// default updater from GetUpdaterAsync is used.
			using (var updater = _multitenancySettings.Enabled
				? await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
				: await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
			{
				updater.SetAutomaticCategoriesEnabled(request.Enable);

				// Automatic categories are removed only when disabling, while custom categories
				// below are removed either way.
				if (!request.Enable)
					updater.DeleteAutomaticCategories();

				updater.DeleteCustomCategories();

				await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		// When Enable is true, a run is scheduled one second ahead. When it is false, the
		// scheduler is stopped for the current tenant.
		if (request.Enable)
			_scheduler.Schedule(TimeSpan.FromSeconds(1));
		else
			await _scheduler.StopForTenantAsync();

		return Unit.Value;
	}
}
