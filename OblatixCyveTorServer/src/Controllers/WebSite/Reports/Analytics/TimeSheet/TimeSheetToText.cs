using System.Globalization;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Time.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

public static class TimeSheetToText
{
    /// <summary>
    /// The timesheet as a table for the clipboard, headers first: the group columns (but the hidden
    /// ones), first and last occurrence (as times), each totals column (followed by its time as
    /// tracked with includeNotRounded; without the columns that hold no time with
    /// hideZeroResultColumns), the grand total, the notes. Days are written in the date format
    /// (ISO dates when none is given).
    /// </summary>
    public static object?[][] GetClipboardText(List<TagNode> nodes, IEnumerable<GeneratedColumn> columns, IEnumerable<object> totalsNames, bool includeTotal,
        bool includeFirstLastOccurrence, bool includeNotes, bool includeNotRounded, string decimalSeparator, string? dateFormat, TimeSpanFormat timeSpanFormat,
        int[] hiddenColumnIndexes, bool hideZeroResultColumns, string firstOccurrenceTranslation, string lastOccurrenceTranslation, string notesTranslation,
        string totalTranslation, string notRoundedTranslation)
    {
        var shownColumns = columns.Where((_, i) => !hiddenColumnIndexes.Contains(i)).ToArray();
        var names = totalsNames.ToArray();
        var width = includeNotRounded ? 2 : 1;
        var totals = Enumerable.Range(0, names.Length / width).Where(i => !hideZeroResultColumns || nodes.Any(n => n.RoundedPartialTotals[i] > 0)).ToArray();
        var format = new FormatTimeSpanOptions(decimalSeparator, timeSpanFormat);
        Func<DateOnly, string> formatDate = dateFormat == null ? DateOnlyJson.Serialize : d => d.ToString(dateFormat, CultureInfo.InvariantCulture);
        IEnumerable<object?> Durations(long rounded, long actual) => includeNotRounded
            ? [TimeSpanSeconds.FromSeconds(rounded).ToTimeSpanString(format), TimeSpanSeconds.FromSeconds(actual).ToTimeSpanString(format)]
            : [TimeSpanSeconds.FromSeconds(rounded).ToTimeSpanString(format)];

        var header = shownColumns.Select(c => (object?)c.Name)
            .Concat(includeFirstLastOccurrence ? [firstOccurrenceTranslation, lastOccurrenceTranslation] : [])
            .Concat(totals.SelectMany(i => names.Skip(i * width).Take(width)))
            .Concat(includeTotal ? includeNotRounded ? [totalTranslation, $"{totalTranslation} ({notRoundedTranslation})"] : [totalTranslation] : [])
            .Concat(includeNotes ? [notesTranslation] : []);
        var rows = nodes.Select(n => shownColumns.Select((c, i) => (object?)(n.IsTotalsNode && i > 0 ? "" : c.FormatColumnValue(n[c.Name], formatDate)))
            .Concat(includeFirstLastOccurrence ? [n.FirstOccurrence, n.LastOccurrence] : [])
            .Concat(totals.SelectMany(i => Durations(n.RoundedPartialTotals[i], n.ActualPartialTotals[i])))
            .Concat(includeTotal ? Durations(n.Total, n.ActualTotal) : [])
            .Concat(includeNotes ? [NotesUtil.CombineNotes(n.Comments, ";")] : []));
        return rows.Prepend(header).Select(r => r.ToArray()).ToArray();
    }
}
