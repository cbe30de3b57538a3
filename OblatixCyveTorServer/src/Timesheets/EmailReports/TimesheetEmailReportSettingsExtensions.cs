/*
 * Reads and writes a user's timesheet e-mails and their send states as two keyed settings. Reads
 * go through a snapshot and writes through an updater. A getter and its setter must use the same
 * key string, or the values written are not the ones read back.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A user's timesheet e-mails (setting email.timesheetReports) and their send state (setting
/// email.timesheetReportingState), both in the user's own settings.
/// </summary>
public static class TimesheetEmailReportSettingsExtensions
{
    public static TimesheetEmailReportSettings[]? GetEmailTimesheetReports(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<TimesheetEmailReportSettings[]?>("email.timesheetReports");

    public static void SetEmailTimesheetReports(this IGlobalAppSettingsUpdater updater, TimesheetEmailReportSettings[] reports) => updater.Update("email.timesheetReports", reports);

    /// <summary>
    /// One state per report, carrying the report's Id and its last scheduled and sent times.
    /// </summary>
    public static TimesheetEmailReportingState[]? GetEmailTimesheetReportingState(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<TimesheetEmailReportingState[]?>("email.timesheetReportingState");

    public static void SetEmailTimesheetReportingState(this IGlobalAppSettingsUpdater updater, TimesheetEmailReportingState[] states) => updater.Update("email.timesheetReportingState", states);
}
