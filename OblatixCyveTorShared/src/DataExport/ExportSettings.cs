namespace Oblatix.CyveTor.Shared.DataExport;

/// <summary>
/// How exported files are written: the CSV delimiter, and times as ISO 8601 or in the display
/// date and hour formats.
/// </summary>
public record ExportSettings(string CsvDelimiter, ExportDateTimeFormat DateTimeFormat, string DisplayDateFormat, bool HourFormat24);
