namespace Oblatix.CyveTor.Shared.DataExport;

/// <summary>
/// How exported files are written: the CSV delimiter, and times as ISO 8601 or in the display
/// date and hour formats.
/// </summary>
public record ExportSettings(string CsvDelimiter, ExportDateTimeFormat DateTimeFormat, string DisplayDateFormat, bool HourFormat24)
{
    /// <summary>
    /// A CSV field: in quotes (its quotes doubled) when it holds a quote, a line break or the
    /// delimiter; none stays empty.
    /// </summary>
    public string QuoteCsvField(string? value) =>
        value == null ? "" : value.IndexOfAny(['"', '\r', '\n']) >= 0 || value.Contains(CsvDelimiter) ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
}
