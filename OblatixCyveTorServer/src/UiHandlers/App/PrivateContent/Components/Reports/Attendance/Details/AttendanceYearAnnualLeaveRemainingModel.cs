/*
 * Holds one user's remaining annual leave for one year, with optional carry-over days and an
 * optional expiry date, and can be built from the leave report's model.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using System;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details
{
    public record AttendanceYearAnnualLeaveRemainingModel(
        int UserId,
        int Year,
        decimal TotalDaysRemaining,
        decimal? CarryOverDaysRemaining,
        DateOnly? CarryOverExpirationDate) {
        #region CreateFromModel
        /// <summary>
        /// Copies the five values one for one and in the same order, with no conversion, so
        /// nullable values that are empty stay empty.
        /// </summary>
        public static AttendanceYearAnnualLeaveRemainingModel CreateFromModel(
            YearAnnualLeaveRemainingModel model) {
            return new AttendanceYearAnnualLeaveRemainingModel(
                model.UserId,
                model.Year,
                model.TotalDaysRemaining,
                model.CarryOverDaysRemaining,
                model.CarryOverExpirationDate);
        }
        #endregion
    }
}
