/*
 * Serves the personal leave legend for one calendar year: leave totals per type, the year's
 * weekend and work-free day counts, and optionally the current user's remaining annual leave.
 * Handle resolves the year, runs two leave queries, and reads the annual leave type and the
 * allowance setting. Only when that setting is on does it ask AnnualLeaveReader for the remaining
 * balance, computed from the user's annual-leave records.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// Gets leave legend.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetPersonalLeaveLegendRequest(int Year) : IRequest<GetPersonalLeaveLegendResponse>;

/// <summary>
/// Response.
/// </summary>
/// <param name="LeaveTypes">Leave types.</param>
/// <param name="WeekendsCount">Weekends count.</param>
/// <param name="WorkFreeDaysCount">Work free day count.</param>
/// <param name="AnnualLeaveRemaining">Remaining leave.</param>
public record GetPersonalLeaveLegendResponse(LeaveDaysModel[] LeaveTypes, int WeekendsCount, int WorkFreeDaysCount, AnnualLeaveRemainingModel? AnnualLeaveRemaining);

/// <summary>
/// Handler.
/// </summary>
public class GetPersonalLeaveLegendRequestHandler(
    LeaveService leaveService,
    LeaveTypeDatabase leaveTypeDatabase,
    AnnualLeaveReader annualLeaveReader,
    RangeServiceProvider rangeServiceProvider,
    GlobalAppSettings globalAppSettings,
    IUserAccessor userAccessor) : IRequestHandler<GetPersonalLeaveLegendRequest, GetPersonalLeaveLegendResponse>
{
    public async Task<GetPersonalLeaveLegendResponse> Handle(GetPersonalLeaveLegendRequest request, CancellationToken cancellationToken)
    {
        // A Year of 0 selects the current UTC year, and any other value is used as given, so Year
        // 2024 yields 2024-01-01 to 2024-12-31.
        var from = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 1, 1);
        var to = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 12, 31);

        // Only the current user's leaves in the range are fetched here, and they are used solely
        // for the annual leave balance below.
        var allLeaves = await leaveService.GetAsync(new LeaveQuery([userAccessor.User.UserId], from, to, false), CancellationToken.None).ConfigureAwait(false);

        // The legend totals come from this second query, which is keyed by the same resolved year
        // as from and to.
        var leaves = await leaveService.GetWithUserAsync(from.Year, true, cancellationToken).ConfigureAwait(false);

        var rangeService = rangeServiceProvider.Create();

        AnnualLeaveRemaining? annualLeaveRemaining = null;

        var annualLeaveType = await leaveTypeDatabase.GetAnnualLeaveType(cancellationToken).ConfigureAwait(false);

        var enabled = GlobalAppSettingsExtensions.GetAnnualLeaveAllowanceEnabled(globalAppSettings.GetSnapshot());

        // With the allowance setting off, annualLeaveRemaining stays null and so does the response
        // field; SingleAsync requires exactly one result for the single user and year.
        if (enabled)
            annualLeaveRemaining = await annualLeaveReader.GetAnnualLeaveRemainingAsync(
                    from.Year, from.Year, [userAccessor.User.UserId], allLeaves.Where(x => x.LeaveTypeId == annualLeaveType.Id), Array.Empty<UserLeaveInterval>(), CancellationToken.None)
                .SingleAsync(cancellationToken).ConfigureAwait(false);

        // Totals sum NoOfWorkingDays per leave type, so a type with leaves of 3 and 2 working days
        // shows 5.
        var legendItems = leaves.GroupBy(x => x.LeaveType).Select(g => new LeaveDaysModel(
            Components.Leave.LeaveTypeModel.Create(g.Key),
            g.Sum(l => l.NoOfWorkingDays)
        )).ToArray();

        // Weekend and work-free day counts cover the whole resolved year, whatever leave was
        // taken.
        return new GetPersonalLeaveLegendResponse(legendItems,
            rangeService.GetWeekendDays(from, to).Length,
            rangeService.GetWorkFreeDays(from, to, true).Length,
            annualLeaveRemaining == null ? null : AnnualLeaveRemainingModel.Create(YearAnnualLeaveRemainingModel.Create(annualLeaveRemaining)));
    }
}
