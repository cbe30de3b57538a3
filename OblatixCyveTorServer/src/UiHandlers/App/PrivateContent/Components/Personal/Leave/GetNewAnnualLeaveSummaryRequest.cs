/*
 * Declares a view-level request and its response for previewing a new leave. The request gives a
 * period and a day fraction, with an optional user and leave id. The response returns work days
 * and annual leave days exceeded.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetNewAnnualLeaveSummaryRequest(
	int? UserId,
	DateOnly NewLeaveFrom,
	DateOnly NewLeaveTo,
	DayFractionTypeModel DayFractionType,
	int? IgnoreLeaveId) : IRequest<GetNewAnnualLeaveSummaryResponse>;

/// <summary>
/// Decimal allows fractional totals produced by day fractions.
/// </summary>
public record GetNewAnnualLeaveSummaryResponse(
	decimal WorkDays,
	decimal AnnualLeaveDaysExceeded);
