/*
 * Wraps one kind of alert with its groups. The kind is an integer set by the factory methods: 1
 * for expected duration, 2 for late arrival, 3 for early leave and 4 for absent workdays.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Alerts
{
    public class AlertViewModel
    {
        public int AlertType { get; set; }
        public AlertGroupViewModel[] Groups { get; set; }

        public AlertViewModel(int alertType, AlertGroupViewModel[] groups)
        {
            AlertType = alertType;
            // Groups are sorted by how many alerts they hold, most first, e.g. counts 1, 4, 2
            // become 4, 2, 1. Null groups stay null.
            Groups = groups?.OrderByDescending(x => x.Alerts.Length).ToArray();
        }

        /// <summary>
        /// An empty alert has null Groups rather than an empty array.
        /// </summary>
        public static AlertViewModel CreateEmptyAlert(int alertType)
        {
            return new AlertViewModel(alertType, null);
        }

        public static AlertViewModel CreateEarlyLeaveAlert(AlertGroupViewModel[] groups)
        {
            return new AlertViewModel(3, groups);
        }

        public static AlertViewModel CreateLateArrivalAlert(AlertGroupViewModel[] groups)
        {
            return new AlertViewModel(2, groups);
        }

        public static AlertViewModel CreateExpectedDurationAlert(AlertGroupViewModel[] groups)
        {
            return new AlertViewModel(1, groups);
        }

        public static AlertViewModel CreateAbsentWorkdaysAlert(AlertGroupViewModel[] groups)
        {
            return new AlertViewModel(4, groups);
        }
    }
}
