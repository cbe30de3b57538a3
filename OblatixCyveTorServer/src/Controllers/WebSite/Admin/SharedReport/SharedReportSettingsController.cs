/*
 * Serves the admin API to list, read, create, edit, delete and reset the hash of shared reports,
 * with each action first asserting the administration-settings permission. With multitenancy on,
 * reports are scoped to the current user: listing returns only that user's reports, new ones
 * record the user id as owner, and every read or change by id first checks ownership through
 * IsOwnSharedReportAsync. With multitenancy off, every report is visible and new reports get no
 * owner. Requests that fail a check end quietly without an error.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using static Oblatix.CyveTor.Shared.Helpers.StringExtensions;
using static Oblatix.CyveTor.Shared.Security.AuthorizationTokenExtensions;
using static Oblatix.CyveTor.Shared.Tags.TagUtil;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.SharedReport
{
	[Route("ui-api/sharedReportSettings")]
	public class SharedReportSettingsController : Controller
	{
		private readonly SharedReportsDatabase _sharedReportsDatabase;
		private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
		private readonly IMultitenancySettings _multitenancySettings;
		private readonly IUserAccessor _userAccessor;

		public SharedReportSettingsController(
			SharedReportsDatabase sharedReportsDatabase,
			IAuthorizationTokenAccessor authorizationTokenAccessor,
			IMultitenancySettings multitenancySettings,
			IUserAccessor userAccessor)
		{
			_sharedReportsDatabase = sharedReportsDatabase;
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_multitenancySettings = multitenancySettings;
			_userAccessor = userAccessor;
		}

		[Authorize]
		[HttpGet]
		[Route("getAll")]
		public async Task<SharedReportSettingsViewModel[]> GetAll(CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeAdministrationSettings);
			// The owner key is the user id as a string, the same form used when saving and when
			// checking ownership.
			var sharedReports = _multitenancySettings.Enabled
				? await _sharedReportsDatabase.GetSharedReportByOwnerAsync(_userAccessor.User.UserId.ToString(), cancellationToken)
				: await _sharedReportsDatabase.GetSharedReportsAsync(cancellationToken);
			// The stored billable filter is an integer and is cast to TagLabelFilterType for the
			// view model.
			return sharedReports.Select(sp => new SharedReportSettingsViewModel(sp.Id, sp.Name, sp.Hash, sp.TagCombinations, (TagLabelFilterType) sp.BillableFilterType)).ToArray();
		}

		[Authorize]
		[HttpGet]
		[Route("get")]
		public async Task<SharedReportSettingsViewModel> Get(int id, CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeAdministrationSettings);
			// Id 0, or a report outside the user's scope, yields an empty view model rather than
			// an error.
			if (id == 0 || !await IsOwnSharedReportAsync(id, cancellationToken))
			{
				return new SharedReportSettingsViewModel();
			}

			var sharedReport = await _sharedReportsDatabase.GetSharedReportAsync(id, cancellationToken);

			return new SharedReportSettingsViewModel(sharedReport.Id, sharedReport.Name, sharedReport.Hash, sharedReport.TagCombinations, (TagLabelFilterType) sharedReport.BillableFilterType);
		}

		[Authorize]
		[HttpPost]
		[Route("edit")]
		public async Task Edit(int? id, string name, string tagCombinations, int billableFilterType)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeAdministrationSettings);
			// An empty name or tag list ends the request without saving or reporting anything.
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			if (string.IsNullOrEmpty(tagCombinations))
			{
				return;
			}

			// Each line is one tag combination. A line is dropped if any of its single tags is
			// invalid. Kept lines are rewritten as their tags in single casing joined by ", ", and
			// lines that become identical after this rewriting collapse to one.
			string[] parsedTagCombinations = tagCombinations.SplitIntoLines().Where(tc => GetAllSingleTagsInSingleCasingFromTagCombination(tc).All(IsValidTag)).Select(tc => string.Join(", ", GetAllSingleTagsInSingleCasingFromTagCombination(tc))).Distinct().ToArray();
			// A null or zero id creates a report. Any other id edits an existing report, but only
			// if it is in the user's scope.
			if (!id.HasValue || id == 0)
			{
				await _sharedReportsDatabase.SaveSharedReportAsync(Server.SharedReports.SharedReport.CreateNew(_multitenancySettings.Enabled ? _userAccessor.User.UserId.ToString() : null, name, parsedTagCombinations, billableFilterType), CancellationToken.None);
			}
			else
			{
				if (!await IsOwnSharedReportAsync(id.Value, CancellationToken.None))
				{
					return;
				}

				var sharedReport = await _sharedReportsDatabase.GetSharedReportAsync(id.Value, CancellationToken.None);
				sharedReport?.Update(name, parsedTagCombinations, billableFilterType);
				await _sharedReportsDatabase.SaveSharedReportAsync(sharedReport, CancellationToken.None);
			}
		}

		[Authorize]
		[HttpPost]
		[Route("delete")]
		public async Task Delete(int id)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeAdministrationSettings);
			if (!await IsOwnSharedReportAsync(id, CancellationToken.None))
			{
				return;
			}

			await _sharedReportsDatabase.DeleteSharedReportAsync(id, CancellationToken.None);
		}

		[Authorize]
		[HttpPost]
		[Route("reset")]
		public async Task Reset(int id)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeAdministrationSettings);
			if (!await IsOwnSharedReportAsync(id, CancellationToken.None))
			{
				return;
			}

			var sharedReport = await _sharedReportsDatabase.GetSharedReportAsync(id, CancellationToken.None);
			if (sharedReport == null)
			{
				return;
			}

			// Reset changes only the hash, through ResetHash, and then saves the report.
			sharedReport.ResetHash();
			await _sharedReportsDatabase.SaveSharedReportAsync(sharedReport, CancellationToken.None);
		}

		/// <summary>
		/// Without multitenancy any id counts as own. Otherwise the user's reports are loaded and
		/// the id must be among them, so in that mode an unknown id is not own.
		/// </summary>
		private async Task<bool> IsOwnSharedReportAsync(int id, CancellationToken cancellationToken)
		{
			if (!_multitenancySettings.Enabled)
			{
				return true;
			}

			var ownReports = await _sharedReportsDatabase.GetSharedReportByOwnerAsync(_userAccessor.User.UserId.ToString(), cancellationToken);
			return ownReports.Any(sp => sp.Id == id);
		}
	}

	/// <summary>
	/// Data sent to the admin UI for one shared report. The parameterless form leaves all
	/// properties at their defaults and is what Get returns when no report may be shown.
	/// </summary>
	public class SharedReportSettingsViewModel
	{
		public int Id { get; set; }
		public string? Name { get; set; }
		public string? Hash { get; set; }
		public string[] TagCombinations { get; set; } = null!;
		public TagLabelFilterType BillableFilterType { get; set; }

		public SharedReportSettingsViewModel()
		{
		}

		public SharedReportSettingsViewModel(int id, string? name, string? hash, string[] tagCombinations, TagLabelFilterType billableFilterType)
		{
			Id = id;
			Name = name;
			Hash = hash;
			TagCombinations = tagCombinations;
			BillableFilterType = billableFilterType;
		}
	}
}
