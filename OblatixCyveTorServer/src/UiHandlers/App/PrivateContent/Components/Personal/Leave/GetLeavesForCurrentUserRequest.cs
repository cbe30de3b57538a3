/*
 * Builds the list of the current user's leaves for one calendar year, ready for display. The
 * handler loads the year's leaves, all leave types, a translation, a range service, the user's
 * current approvers, the allowed operations per leave and the users named as approvers on those
 * leaves. It then turns each leave into a LeaveModel.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetLeavesForCurrentUserRequest(int Year) : IRequest<GetLeavesForCurrentUserResponse>;

public record GetLeavesForCurrentUserResponse(LeaveModel[] Leaves);

public class GetLeavesForCurrentUserRequestHandler(
	IUserAccessor userAccessor,
	LeaveService leaveService,
	LeaveTypeDatabase leaveTypeDatabase,
	TranslationCache translationCache,
	RangeServiceProvider rangeServiceProvider,
	LeaveApproverReader leaveApproverReader,
	IUserDatabase userDatabase
) : IRequestHandler<GetLeavesForCurrentUserRequest, GetLeavesForCurrentUserResponse>
{
	public async Task<GetLeavesForCurrentUserResponse> Handle(
		GetLeavesForCurrentUserRequest request, CancellationToken cancellationToken)
	{
		// A Year of 0 falls back to the current UTC year, and the range runs from 1 January to 31
		// December inclusive.
		var currentYear = request.Year == 0 ? DateTime.UtcNow.Year : request.Year;
		var from = new DateOnly(currentYear, 1, 1);
		var to = new DateOnly(currentYear, 12, 31);

		var leaves = await leaveService.GetAsync(
			new LeaveQuery([userAccessor.User.UserId], from, to, false),
			cancellationToken).ConfigureAwait(false);

		var leaveTypes = await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
		// Every leave's LeaveTypeId must appear here, because the indexer in the projection below
		// has no fallback for a missing key.
		var leaveTypeById = leaveTypes.ToDictionary(lt => lt.Id);

		var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);

		var rangeService = rangeServiceProvider.Create();

		// Get approvers for current user
		var currentApprovers = await leaveApproverReader
			.GetApproversForUserAsync(userAccessor.User.UserId, cancellationToken)
			.ToDictionaryAsync(a => a.UserId, cancellationToken: cancellationToken)
			.ConfigureAwait(false);

		// Each leave id must have an entry here, since the projection indexes this result
		// directly.
		var allowedOperationsByLeaveId = await leaveService.GetAllowedOperationsByLeaveIdAsync(leaves, cancellationToken);

		var existingLeavesApprovers = await userDatabase
			.GetAsync(UserDatabaseQuery.All.WithUserIds(leaves.Select(l => l.ApproverId).WhereNotNull().Distinct().ToArray()), cancellationToken)
			.ConfigureAwait(false);

		// Display names come from the distinct, non-null ApproverIds of the loaded leaves, so
		// leaves without an approver add no lookup.
		var existingLeavesApproversById = existingLeavesApprovers.ToDictionary(u => u.UserId);

		// The approver id is passed on only while that user is still one of the current user's
		// approvers, and otherwise it is null. Days equal the work-day count times the fraction
		// value, for example 3 work days at 0.5 give 1.5.
		return new(leaves.Select(leave =>
			LeaveModel.Create(
				leave,
				userAccessor.User,
				leaveTypeById[leave.LeaveTypeId],
				leave.ApproverId is { } approverId && currentApprovers.ContainsKey(approverId) ? approverId : null,
				leave.ApproverId is not null && existingLeavesApproversById.TryGetValue(leave.ApproverId.Value, out var approver) ? approver.DisplayName : null,
				rangeService.GetWorkDays(leave.From, leave.To).Length * leave.DayFractionType.ToDayFractionValue(),
				allowedOperationsByLeaveId[leave.Id].ToArray(),
				translation)).ToArray());
	}
}
