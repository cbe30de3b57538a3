/*
 * Defines the mediator request for one year's annual leave summary and its reply, an array of
 * per-user items, each carrying the user, their leave days, remaining annual leave and a decimal
 * total of leave days.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveSummary;

using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

using global::Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetAnnualLeaveSummaryRequest(int Year) : IRequest<GetAnnualLeaveSummaryResponse>;

public record GetAnnualLeaveSummaryResponse(AnnualLeaveSummaryItemModel[] Items);

public record AnnualLeaveSummaryItemModel(LeaveUserModel User, LeaveDaysModel[] LeaveDays, AnnualLeaveRemainingModel AnnualLeaveRemaining, decimal TotalLeaveDays);
