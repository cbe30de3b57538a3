namespace Oblatix.CyveTor.Shared.DataExport;

/// <summary>
/// How exported files write dates: in the display date format, or as ISO 8601.
/// </summary>
public enum ExportDateTimeFormat
{
    Display,
    Iso
}
