namespace Oblatix.CyveTor.Shared.TimeSheet;

/// <summary>
/// The periods a timesheet's time is totalled by: one total (All), or a column a day, week, month
/// or year.
/// </summary>
public enum TotalType
{
    All,
    Day,
    Week,
    Month,
    Year
}
