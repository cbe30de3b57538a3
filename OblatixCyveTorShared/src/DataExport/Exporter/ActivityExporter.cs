/*
 * Streams activity rows into an export file. Open creates the writer, ExportHeaderAsync writes the
 * first row, ExportActivityAsync adds one row per activity until the row limit, and DisposeAsync
 * finishes the file. CSV lines go to disk as they are written, while an Excel workbook is built in
 * memory and saved only on dispose. Every row, the header included, goes through Columns, so the
 * optional device and type columns line up with their headings.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Shared.DataExport.Exporter;

/// <summary>
/// Writes activities, a row each, to a CSV file or an Excel workbook: the device (when asked for),
/// the timeline type (unless all are of one type, which then names the name column), start, end,
/// duration, name and notes. Times are cut to the bounds given; an Excel sheet takes as many rows
/// as Excel does.
/// </summary>
public sealed class ActivityExporter : IAsyncDisposable
{
    /// <summary>
    /// The header row counts toward this limit, and the same limit applies to CSV files.
    /// </summary>
    private const int MaxRows = 1_048_576;

    private readonly ExportSettings _settings;
    private readonly string _fileName;
    private readonly string? _timelineType;
    private readonly bool _includeDevice;
    private readonly StreamWriter? _csv;
    private readonly XLWorkbook? _workbook;
    /// <summary>
    /// Rows written so far; because it is incremented before a row is written, it is also the
    /// 1-based Excel row number of the latest row.
    /// </summary>
    private int _rows;

    private ActivityExporter(ExportSettings settings, string fileName, ExportType exportType, string? timelineType, bool includeDevice)
    {
        (_settings, _fileName, _timelineType, _includeDevice) = (settings, fileName, timelineType, includeDevice);
        if (exportType == ExportType.Excel)
        {
            _workbook = new XLWorkbook();
            _workbook.AddWorksheet("Activities");
        }
        else
        {
            // Overwrites any existing file and writes a UTF-8 byte order mark first.
            _csv = new StreamWriter(fileName, false, new UTF8Encoding(true));
        }
    }

    public static ActivityExporter Open(ExportSettings settings, string fileName, ExportType exportType, string? timelineType, bool includeDevice) =>
        new(settings, fileName, exportType, timelineType, includeDevice);

    public Task ExportHeaderAsync(CancellationToken cancellationToken) =>
        WriteRowAsync(Columns("Device", "Type", "Start", "End", "Duration", _timelineType ?? "Name", "Notes"), cancellationToken);

    /// <summary>
    /// False, and nothing written, when the file takes no more rows.
    /// </summary>
    public async Task<bool> ExportActivityAsync(ActivityReportActivity activity, string environmentName, DateTime? from, DateTime? to, CancellationToken cancellationToken)
    {
        if (_rows >= MaxRows)
        {
            return false;
        }

        // A null bound keeps the activity's own time, since a comparison with null is false; for
        // example, from 09:00 and an activity from 08:30 to 10:00 give a start of 09:00 and a
        // duration of 1:00:00.
        var start = from > activity.StartTime.DateTime ? from.Value : activity.StartTime.DateTime;
        var end = to < activity.EndTime.DateTime ? to.Value : activity.EndTime.DateTime;
        await WriteRowAsync(Columns(environmentName, activity.Timeline.Schema.Type.Name, Format(start), Format(end), (end - start).ToString(@"h\:mm\:ss", CultureInfo.InvariantCulture),
            activity.Name ?? "", activity.Values.Value<string>("notes") ?? ""), cancellationToken).ConfigureAwait(false);
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        if (_csv != null)
        {
            await _csv.DisposeAsync().ConfigureAwait(false);
        }

        if (_workbook != null)
        {
            // The Excel file exists only after this save; CSV text was already written as the rows
            // came in.
            _workbook.SaveAs(_fileName);
            _workbook.Dispose();
        }
    }

    /// <summary>
    /// For example, with the device column off and a timeline type of "Project", the header becomes
    /// Start, End, Duration, Project, Notes.
    /// </summary>
    private string[] Columns(string device, string type, params string[] rest) =>
        (_includeDevice ? [device] : Array.Empty<string>()).Concat(_timelineType == null ? [type] : []).Concat(rest).ToArray();

    /// <summary>
    /// Appends HH:mm:ss or h:mm:ss tt to the display date format; the invariant culture keeps the
    /// AM/PM markers in English.
    /// </summary>
    private string Format(DateTime time) => _settings.DateTimeFormat == ExportDateTimeFormat.Iso
        ? time.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture)
        : time.ToString(_settings.DisplayDateFormat + (_settings.HourFormat24 ? " HH:mm:ss" : " h:mm:ss tt"), CultureInfo.InvariantCulture);

    private async Task WriteRowAsync(string[] values, CancellationToken cancellationToken)
    {
        _rows++;
        if (_csv != null)
        {
            // Each field is quoted only when QuoteCsvField finds it necessary, and the fields are
            // joined with the configured delimiter.
            await _csv.WriteLineAsync(string.Join(_settings.CsvDelimiter, values.Select(_settings.QuoteCsvField)).AsMemory(), cancellationToken).ConfigureAwait(false);
            return;
        }

        var row = _workbook!.Worksheet(1).Row(_rows);
        for (var i = 0; i < values.Length; i++)
        {
            row.Cell(i + 1).Value = values[i] ?? "";
        }
    }
}
