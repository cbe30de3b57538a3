namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

/// <summary>
/// The UI's names of the timesheet total periods (see TotalType).
/// </summary>
public enum TotalTypeModel
{
    All,
    Day,
    Week,
    Month,
    Year
}
