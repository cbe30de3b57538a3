/*
 * Holds one user's remaining annual leave for a year, with optional carry-over days and their
 * expiry date, for the personal leave UI; Create builds it from a YearAnnualLeaveRemainingModel.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using System;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;
public record AnnualLeaveRemainingModel(
        int UserId,
        int Year,
        decimal TotalDaysRemaining,
        decimal? CarryOverDaysRemaining,
        DateOnly? CarryOverExpirationDate)
{
    /// <summary>
    /// A null source gives null, so a missing value stays missing; otherwise the five fields are
    /// copied one to one.
    /// </summary>
    public static AnnualLeaveRemainingModel? Create(YearAnnualLeaveRemainingModel? annualLeaveRemaining)
    {
        if (annualLeaveRemaining != null)
        {
            return new AnnualLeaveRemainingModel(
                annualLeaveRemaining.UserId,
                annualLeaveRemaining.Year,
                annualLeaveRemaining.TotalDaysRemaining,
                annualLeaveRemaining.CarryOverDaysRemaining,
                annualLeaveRemaining.CarryOverExpirationDate);
        }
        return null;
    }
}
