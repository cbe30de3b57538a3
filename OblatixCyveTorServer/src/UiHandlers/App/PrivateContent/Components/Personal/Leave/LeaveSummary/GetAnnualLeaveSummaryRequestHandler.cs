/*
 * Builds a per-user leave summary for one calendar year. It first checks that the caller may view
 * reports, then picks the visible users and loads their leaves from 1 January to 31 December.
 * Those leaves are grouped by user and by leave type, and each group is converted into work days
 * through the range service. When the annual leave allowance setting is on, the remaining
 * allowance for all users is read once and then looked up per user. Users are filtered through
 * LeaveUserHelper before the summary models are built.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveSummary;

public class GetAnnualLeaveSummaryRequestHandler(LeaveService leaveService, LeaveTypeDatabase leaveTypeDatabase, AnnualLeaveReader annualLeaveReader,
    RangeServiceProvider rangeServiceProvider,
    GlobalAppSettings globalAppSettings, IUserAccessor userAccessor, IUserDatabase userDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor,
    AuthorizationReader authorizationReader, IMultitenancySettings multitenancySettings, ITenantAccessor tenantAccessor) : IRequestHandler<GetAnnualLeaveSummaryRequest, GetAnnualLeaveSummaryResponse>
{
    public async Task<GetAnnualLeaveSummaryResponse> Handle(GetAnnualLeaveSummaryRequest request, CancellationToken cancellationToken)
    {
        await authorizationReader.AssertAuthorizedAsync(authorizationTokenAccessor.Token, null, Operation.ViewReports, cancellationToken).ConfigureAwait(false);

        // A Year of 0 resolves to the current UTC year, and both bounds use that same year, so the
        // range covers the whole year inclusive.
        var from = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 1, 1);
        var to = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 12, 31);

        ServerUser[] users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        if (multitenancySettings.Enabled)
        {
            // With multitenancy, only the user whose id matches the tenant's UserId is kept, so
            // the result holds at most one user.
            users = [.. users.Where(u => u.UserId == tenantAccessor.Tenant.UserId)];
        }
        else
        {
            // Otherwise the list is narrowed to the users the current user may view reports for.
            users = await authorizationReader.GetTargetUsersForOperationAsync(AuthorizationUser.Create(userAccessor.User),
                Operation.ViewReports, users, cancellationToken).ConfigureAwait(false);
        }

        var leaves = await leaveService.GetAsync(new LeaveQuery(users.Select(u => u.UserId).ToArray(), from, to, false), cancellationToken).ConfigureAwait(false);

        LeaveWithUser[] leavesWithUser = await leaveService.GetWithUserAsync(leaves, cancellationToken).ConfigureAwait(false);
        // Users with no leaves in the year get no entry here, so the later GetValueOrDefault
        // lookup yields null for them.
        var leavesByUserIds = leavesWithUser.GroupBy(l => l.User.UserId).ToDictionary(g => g.Key, g => g.ToArray());

        var rangeService = rangeServiceProvider.Create();

        var annualLeaveType = await leaveTypeDatabase.GetAnnualLeaveType(cancellationToken).ConfigureAwait(false);

        var settingsSnapshot = globalAppSettings.GetSnapshot();

        Func<int, YearAnnualLeaveRemainingModel>? createAnnualLeaveRemainingForUser = null;

        if (settingsSnapshot.GetAnnualLeaveAllowanceEnabled())
        {
            // The remaining allowance is read for the resolved year, so a Year of 0 means the
            // current year here as well.
            IReadOnlyDictionary<int, AnnualLeaveRemaining> annualLeaveRemainingByUserId = await annualLeaveReader.GetAnnualLeaveRemainingAsync(from: from.Year, to: from.Year,
            users.Select(u => u.UserId), leaves.Where(x => x.LeaveTypeId == annualLeaveType.Id), [], cancellationToken)
                .ToDictionaryAsync(l => l.UserId, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Users missing from the remaining-allowance results get an empty model for the year;
            // when the setting is off, this delegate stays null.
            createAnnualLeaveRemainingForUser = userId => annualLeaveRemainingByUserId.TryGetValue(userId, out var remaining)
                ? YearAnnualLeaveRemainingModel.Create(remaining)
                : YearAnnualLeaveRemainingModel.CreateEmpty(userId, from.Year);
        }

        var res = users.Select(u => new { User = u, Leaves = leavesByUserIds.GetValueOrDefault(u.UserId) })
            .Where(x => LeaveUserHelper.ShouldDisplayUser(x.User.ActiveStatus == 4, false, x.Leaves is not null))
            .Select(x => new
            {
                x.User,
                LeaveTypeWithDays = x.Leaves?.GroupBy(g => g.LeaveType).Select(g => new LeaveByTypeTotalWorkDays(g.Key,
                    g.Sum(l => rangeService.GetWorkDays(l.From,
                        l.To).Length * l.DayFractionType.ToDayFractionValue()))).ToArray()
                        ?? []
            })
            .Select(x => new AnnualLeaveSummaryItemModel(Components.Leave.LeaveUserModel.Create(x.User),
                x.LeaveTypeWithDays.Select(LeaveDaysModel.Create).ToArray(),
                AnnualLeaveRemainingModel.Create(createAnnualLeaveRemainingForUser?.Invoke(x.User.UserId)),
                x.LeaveTypeWithDays.Sum(l => l.TotalWorkDays)))
            .ToArray();

        return new(res);
    }
}
