/*
 * Sort order for enumerating activities: by start or end time, ascending or descending.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

public record EnumerateActivitiesOrder(EnumerateActivitiesOrderField Field, EnumerateActivitiesOrderDirection Direction);

public enum EnumerateActivitiesOrderField
{
    StartTime,
    EndTime
}

public enum EnumerateActivitiesOrderDirection
{
    Ascending,
    Descending
}
