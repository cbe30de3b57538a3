namespace Oblatix.CyveTor.Shared.TimeSheet;

/// <summary>
/// What a timesheet row is grouped by: the whole tag combination, its first to sixth tag, the
/// day, month or year, the timeline, the notes, the user, the device, or whether it is billable.
/// </summary>
public enum ColumnType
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
