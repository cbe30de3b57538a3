namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// How often a timesheet e-mail is sent.
/// </summary>
public enum ScheduleFrequency
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
