using Oblatix.CyveTor.Shared.DataExport.Formatting;
using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Shared.DataExport.PlainText;

/// <summary>
/// A table as tab-separated text, a line a row, for pasting into a spreadsheet: times as the export
/// settings write them, tabs and line breaks in values turned into spaces.
/// </summary>
public static class TsvPlainTextDataExporter
{
    public static string Format(IEnumerable<object?[]> table, ExportSettings exportSettings) =>
        string.Join(Environment.NewLine, table.Select(row => string.Join('\t', row.Select(value => (value switch
        {
            DateTime time when exportSettings.DateTimeFormat == ExportDateTimeFormat.Iso => time.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            DateTime time => CustomDateTimeFormatter.Format(time, exportSettings.DisplayDateFormat, exportSettings.HourFormat24 ? DisplayHourFormat.Format24 : DisplayHourFormat.Format12),
            _ => value?.ToString() ?? ""
        }).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')))));
}
