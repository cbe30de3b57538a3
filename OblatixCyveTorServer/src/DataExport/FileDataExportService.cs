using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.DataExport;

/// <summary>
/// Writes tables (the first row the headers) to CSV files, with the export delimiter, or to Excel
/// workbooks. Times are written as the export settings say, numbers as they are.
/// </summary>
public class FileDataExportService(TempFileHandler tempFileHandler)
{
    /// <summary>
    /// The table as a file that is deleted once the answer is sent.
    /// </summary>
    public async Task<FileStreamResponse> GetExportFileAsync(IAsyncEnumerable<object[]> rows, ExportType exportType, ExportSettings exportSettings, CancellationToken cancellationToken)
    {
        tempFileHandler.EnsureTempDirectoryExists();
        var fileName = tempFileHandler.GetFullPath($"{Guid.NewGuid()}.{(exportType is ExportType.Excel ? "xlsx" : "csv")}");
        await GetExportFileAsync(fileName, exportType, exportSettings, await rows.ToArrayAsync(cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
        return new FileStreamResponse(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Delete, 4096, FileOptions.DeleteOnClose));
    }

    public async Task GetExportFileAsync(string fileName, ExportType exportType, ExportSettings exportSettings, object[][] rows, CancellationToken cancellationToken)
    {
        if (exportType == ExportType.Excel)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Export");
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                {
                    sheet.Cell(r + 1, c + 1).Value = rows[r][c] switch
                    {
                        null => Blank.Value,
                        DateTime time => time,
                        double or decimal or int or long or float => Convert.ToDouble(rows[r][c], CultureInfo.InvariantCulture),
                        var value => Format(value, exportSettings)
                    };
                }
            }

            workbook.SaveAs(fileName);
            return;
        }

        await using var writer = new StreamWriter(fileName, false, new UTF8Encoding(true));
        foreach (var row in rows)
        {
            await writer.WriteLineAsync(string.Join(exportSettings.CsvDelimiter, row.Select(v => exportSettings.QuoteCsvField(Format(v, exportSettings)))).AsMemory(), cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private static string Format(object? value, ExportSettings exportSettings) => value switch
    {
        null => "",
        DateTime time => ServerExportHelper.GetDateString(time, exportSettings.DateTimeFormat, exportSettings.DisplayDateFormat),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? ""
    };
}

public static class ServerExportHelper
{
    /// <summary>
    /// A date (and its time, when it has one) as ISO 8601 or in the display date format.
    /// </summary>
    public static string GetDateString(DateTime time, ExportDateTimeFormat exportDateTimeFormat, string displayDateFormat) =>
        time.ToString((exportDateTimeFormat == ExportDateTimeFormat.Iso ? "yyyy-MM-dd" : displayDateFormat) + (time.TimeOfDay == TimeSpan.Zero ? "" : exportDateTimeFormat == ExportDateTimeFormat.Iso ? "'T'HH:mm:ss" : " HH:mm:ss"),
            CultureInfo.InvariantCulture);
}
