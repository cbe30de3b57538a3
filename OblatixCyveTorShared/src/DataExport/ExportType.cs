/*
 * The file kinds an export can write: CSV text or an Excel workbook.
 */
namespace Oblatix.CyveTor.Shared.DataExport;

public enum ExportType
{
    Csv,
    Excel
}
