using System.Globalization;
using Oblatix.CyveTor.Shared.TimeSheet;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A column of a built timesheet; writes the values of its rows.
/// </summary>
public record GeneratedColumn(ColumnType ColumnType, string Name)
{
    /// <summary>
    /// Days with the formatter given, months as 2027-01, anything else as its text.
    /// </summary>
    public string FormatColumnValue(object? value, Func<DateOnly, string> formatDate) => value switch
    {
        DateOnly month when ColumnType == ColumnType.Months => month.ToString("yyyy-MM", CultureInfo.InvariantCulture),
        DateOnly date => formatDate(date),
        _ => value?.ToString() ?? ""
    };
}
