namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

/// <summary>
/// The UI's names of how often a timesheet e-mail is sent; the same numbers as ScheduleFrequency.
/// </summary>
public enum ScheduleFrequencyModel
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
