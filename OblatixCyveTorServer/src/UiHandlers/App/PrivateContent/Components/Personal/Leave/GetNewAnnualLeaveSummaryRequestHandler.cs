/*
 * Works out how many working days a planned annual leave would take and by how many days it would
 * exceed the user's remaining allowance. The caller may ask about another user only after an
 * authorization check for editing leave requests. Working days come from the requested interval,
 * with configured work-free days left out and additional work days counted, and are scaled by the
 * chosen day fraction. When the annual leave allowance is switched off, the overdraw is always
 * reported as zero. Otherwise the user's existing leaves for the whole calendar years the interval
 * touches are read, and the new leave is checked against them.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

public class GetNewAnnualLeaveSummaryRequestHandler : IRequestHandler<GetNewAnnualLeaveSummaryRequest, GetNewAnnualLeaveSummaryResponse>
{
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly AuthorizationReader _authorizationReader;
    private readonly AnnualLeaveReader _annualLeaveReader;
    private readonly LeaveService _leaveService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GetNewAnnualLeaveSummaryRequestHandler(
        IUserAccessor userAccessor,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        AuthorizationReader authorizationReader,
        AnnualLeaveReader annualLeaveReader,
        LeaveService leaveService,
        GlobalAppSettings globalAppSettings
    )
    {
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _authorizationReader = authorizationReader;
        _annualLeaveReader = annualLeaveReader;
        _leaveService = leaveService;
        _globalAppSettings = globalAppSettings;
    }

    public async Task<GetNewAnnualLeaveSummaryResponse> Handle(GetNewAnnualLeaveSummaryRequest request, CancellationToken cancellationToken)
    {
        // An interval from the request's start and end dates, used for both the working-day count
        // and the years of the allowance check.
        var newLeave = Interval.Create(request.NewLeaveFrom, request.NewLeaveTo);
        var userId = request.UserId ?? _userAccessor.User.UserId;
        var ignoreLeaveId = request.IgnoreLeaveId;
        var dayFractionType = request.DayFractionType.ToDayFractionType();

        // Reading or planning leave for someone else needs the edit-leave-requests right; reading
        // your own does not.
        if (userId != _userAccessor.User.UserId)
        {
            await _authorizationReader.AssertAuthorizedAsync(_authorizationTokenAccessor.Token, userId, Operation.EditLeaveOfAbsenceRequests, cancellationToken)
                .ConfigureAwait(false);
        }

        var appSettings = _globalAppSettings.GetSnapshot();
        var workFreeDays = appSettings.GetWorkFreeDays().Keys.ToHashSet();
        var additionalWorkDays = appSettings.GetAdditionalWorkDays().Keys.ToHashSet();
        // The working-day count is multiplied by the fraction's value, so a part-day choice gives
        // a smaller day count than the whole days.
        var newLeaveWorkDays = newLeave.WorkDays(workFreeDays, additionalWorkDays) * dayFractionType.ToDayFractionValue();

        if (!_globalAppSettings.GetSnapshot().GetAnnualLeaveAllowanceEnabled())
        {
            return new GetNewAnnualLeaveSummaryResponse(newLeaveWorkDays, 0);
        }

        // The query spans from the first day of the start year to the last day of the end year,
        // because remaining allowance is counted per calendar year.
        var leaveBalanceYearsQuery = new LeaveQuery([userId], new DateOnly(newLeave.Start.Year, 1, 1), new DateOnly(newLeave.End.Year, 12, 31), false);
        var leaveBalanceYearsPersonTotal = await _leaveService.GetAnnualLeavesAsync(leaveBalanceYearsQuery, cancellationToken).ConfigureAwait(false);
        // The leave named by IgnoreLeaveId is dropped so that, when an existing leave is edited,
        // its old days are not counted next to its new interval.
        var leaveBalanceYearsPersonTotalFiltered = leaveBalanceYearsPersonTotal.Where(l => l.Id != ignoreLeaveId).ToArray();
        var leaveRemainingByYear = await _annualLeaveReader.GetAnnualLeaveRemainingAsync(newLeave.Start.Year, newLeave.End.Year, [userId],
                leaveBalanceYearsPersonTotalFiltered, [new UserLeaveInterval(userId, newLeave.Start, newLeave.End, dayFractionType)], cancellationToken)
            .ToDictionaryAsync(l => l.Year, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // Only years whose remaining balance goes negative count, and the shortfall is added as a
        // positive number. For a leave across a year boundary with 2 days left in the first year
        // and -3 in the second, the result is 3. A year with no entry counts as 0.
        var totalDaysRemaining = ArrayExtensions.Through(newLeave.Start.Year, newLeave.End.Year)
            .Select(year => leaveRemainingByYear.GetValueOrDefault(year)?.TotalDaysRemaining ?? 0)
            .Where(totalDaysRemaining => totalDaysRemaining < 0)
            .Select(totalDaysRemaining => -totalDaysRemaining)
            .Sum();

        return new GetNewAnnualLeaveSummaryResponse(newLeaveWorkDays, totalDaysRemaining);
    }
}
