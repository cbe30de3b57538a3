namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

/// <summary>
/// The UI's names of the timesheet columns (see ColumnType).
/// </summary>
public enum ColumnTypeModel
{
    AllTags,
    FirstLevelTags,
    SecondLevelTags,
    ThirdLevelTags,
    FourthLevelTags,
    FifthLevelTags,
    SixthLevelTags,
    Days,
    Months,
    Years,
    Timeline,
    Notes,
    User,
    Source,
    Billable
}
