/*
 * The units a report can group its rows by: calendar periods or team.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

public enum GroupByUnit
{
    Day,
    Month,
    Year,
    Team
}
