/*
 * Lays out an invoice view model from top to bottom on A4 pages and returns the PDF bytes. The
 * Pages helper keeps the current Y position and hands out the page's graphics. It starts a new
 * page when a block's height would cross the bottom margin. Each block reserves its full height
 * first, then draws and moves Y down. Wrap measures text with the current graphics to split it
 * into lines.
 */
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Invoicing;

/// <summary>
/// Draws an invoice on A4 pages with PdfSharpCore in the system's DejaVu Sans: the title and logo,
/// the invoice's details, from and bill to, the items, the totals and the notes.
/// </summary>
public static class InvoicePdfGenerator
{
    /// <summary>
    /// All text uses one font family at 10 points on 14-point lines, and the margin is kept on
    /// every side.
    /// </summary>
    private const string FontFamily = "DejaVu Sans";
    private const double Margin = 50;
    private const double LineHeight = 14;
    private static readonly XFont Regular = new(FontFamily, 10);
    private static readonly XFont Bold = new(FontFamily, 10, XFontStyle.Bold);

    public static byte[] CreatePdf(InvoicePdfViewModel viewModel)
    {
        using var document = new PdfDocument();
        document.Info.Title = $"{viewModel.Title} {viewModel.InvoiceNumber}";
        using (var pages = new Pages(document))
        {
            // Reserves 80 points for the title and logo row; this first Take starts page one,
            // since no graphics exist yet.
            var g = pages.Take(80);
            var width = pages.Width;
            g.DrawString(viewModel.Title, new XFont(FontFamily, 22, XFontStyle.Bold), XBrushes.Black, new XRect(Margin, pages.Y, width, 30), XStringFormats.TopLeft);
            var top = 30.0;
            if (viewModel.Logo is { } logoBytes)
            {
                using var logo = XImage.FromStream(() => new MemoryStream(logoBytes));
                // Fits the logo into 160 by 80 points, keeping its shape, and aligns it right. For
                // example, a 400×100 logo gets min(0.4, 0.8) = 0.4 and is drawn at 160×40.
                var scale = Math.Min(160 / logo.PointWidth, 80 / logo.PointHeight);
                g.DrawImage(logo, Margin + width - logo.PointWidth * scale, pages.Y, logo.PointWidth * scale, logo.PointHeight * scale);
                // The row is as tall as the taller of the title's 30 points and the scaled logo.
                top = Math.Max(top, logo.PointHeight * scale);
            }

            pages.Y += top + LineHeight;
            foreach (var (label, value) in viewModel.Details)
            {
                g = pages.Take(LineHeight);
                Text(g, label, Bold, Margin, pages.Y, 120, XStringFormats.TopLeft);
                Text(g, value, Regular, Margin + 120, pages.Y, width - 120, XStringFormats.TopLeft);
                pages.Y += LineHeight;
            }

            pages.Y += LineHeight;
            var half = width / 2;
            // Both address blocks are wrapped first, so one Take can reserve the label line plus
            // the longer block and keep both columns on one page.
            var fromLines = Wrap(g, viewModel.From.Text, Regular, half - 10);
            var billToLines = Wrap(g, viewModel.BillTo.Text, Regular, half - 10);
            g = pages.Take(LineHeight * (1 + Math.Max(fromLines.Length, billToLines.Length)));
            Lines(g, [viewModel.From.Label], Bold, Margin, pages.Y, half, XStringFormats.TopLeft);
            Lines(g, [viewModel.BillTo.Label], Bold, Margin + half, pages.Y, half, XStringFormats.TopLeft);
            Lines(g, fromLines, Regular, Margin, pages.Y + LineHeight, half, XStringFormats.TopLeft);
            Lines(g, billToLines, Regular, Margin + half, pages.Y + LineHeight, half, XStringFormats.TopLeft);
            // Moves past the label line, the longer block and one blank line.
            pages.Y += LineHeight * (2 + Math.Max(fromLines.Length, billToLines.Length));

            // Columns: the item's name, then quantity, rate and amount aligned right.
            double[] widths = [width - 280, 60, 110, 110];
            // The headers are drawn as row 0, in bold with a black rule below, and every item
            // follows. A row's height comes from its wrapped name; the other cells are single
            // lines aligned right in 60, 110 and 110 points.
            foreach (var (row, index) in viewModel.Items.Prepend(viewModel.ItemHeaders).Select((r, i) => (r, i)))
            {
                var nameLines = Wrap(g, row[0], Regular, widths[0] - 10);
                // The extra 6 points leave room for the rule drawn 3 points above the next row.
                g = pages.Take(LineHeight * nameLines.Length + 6);
                var font = index == 0 ? Bold : Regular;
                Lines(g, nameLines, font, Margin, pages.Y, widths[0], XStringFormats.TopLeft);
                var x = Margin + widths[0];
                for (var column = 1; column < 4; column++)
                {
                    Text(g, row[column], font, x, pages.Y, widths[column], XStringFormats.TopRight);
                    x += widths[column];
                }

                pages.Y += LineHeight * nameLines.Length + 6;
                g.DrawLine(index == 0 ? XPens.Black : XPens.LightGray, Margin, pages.Y - 3, Margin + width, pages.Y - 3);
            }

            pages.Y += LineHeight;
            foreach (var ((label, value), index) in viewModel.Totals.Select((t, i) => (t, i)))
            {
                g = pages.Take(LineHeight);
                // Only the last total row, the balance due, is bold.
                var font = index == viewModel.Totals.Length - 1 ? Bold : Regular;
                Text(g, label, font, Margin, pages.Y, width - 120, XStringFormats.TopRight);
                Text(g, value, font, Margin + width - 110, pages.Y, 110, XStringFormats.TopRight);
                pages.Y += LineHeight;
            }

            // Notes appear only when they have text; the label line and all note lines are
            // reserved together.
            if (viewModel.Notes.Text.Length > 0)
            {
                pages.Y += LineHeight;
                var notesLines = Wrap(g, viewModel.Notes.Text, Regular, width);
                g = pages.Take(LineHeight * (1 + notesLines.Length));
                Text(g, viewModel.Notes.Label, Bold, Margin, pages.Y, width, XStringFormats.TopLeft);
                Lines(g, notesLines, Regular, Margin, pages.Y + LineHeight, width, XStringFormats.TopLeft);
            }
        }

        using var stream = new MemoryStream();
        // Saved only after the Pages block has ended, which disposes the last page's graphics.
        document.Save(stream, false);
        return stream.ToArray();
    }

    private static void Text(XGraphics g, string text, XFont font, double x, double y, double width, XStringFormat format) =>
        g.DrawString(text, font, XBrushes.Black, new XRect(x, y, width, LineHeight), format);

    private static void Lines(XGraphics g, string[] lines, XFont font, double x, double y, double width, XStringFormat format)
    {
        for (var i = 0; i < lines.Length; i++)
        {
            Text(g, lines[i], font, x, y + i * LineHeight, width, format);
        }
    }

    /// <summary>
    /// The text's lines, each broken between words to fit the width.
    /// </summary>
    private static string[] Wrap(XGraphics g, string text, XFont font, double width)
    {
        var lines = new List<string>();
        // Carriage returns are dropped, so CRLF and LF text break the same way. Each newline
        // starts a paragraph, and an empty paragraph still yields an empty line.
        foreach (var paragraph in text.Replace("\r", "").Split('\n'))
        {
            var line = "";
            foreach (var word in paragraph.Split(' '))
            {
                var longer = line.Length == 0 ? word : $"{line} {word}";
                // A word starts a new line only when the line already holds a word, so a word
                // wider than the width stays unbroken on its own line. For example, "a b" at a
                // width that fits only "a" gives the lines "a" and "b".
                if (line.Length > 0 && g.MeasureString(longer, font).Width > width)
                {
                    lines.Add(line);
                    longer = word;
                }

                line = longer;
            }

            lines.Add(line);
        }

        return lines.ToArray();
    }

    /// <summary>
    /// The document's A4 pages, a new one whenever what comes next does not fit; Y is where it goes.
    /// </summary>
    private sealed class Pages(PdfDocument document) : IDisposable
    {
        /// <summary>
        /// The current page and its graphics are both null until the first Take.
        /// </summary>
        private PdfPage? _page;
        private XGraphics? _graphics;

        public double Y { get; set; }

        /// <summary>
        /// With no page yet, the A4 width of 595 points is used, which gives 495.
        /// </summary>
        public double Width => (_page?.Width.Point ?? 595) - 2 * Margin;

        public XGraphics Take(double height)
        {
            // A new page starts on the first call, or when the block would end below the bottom
            // margin; Y then resets to the top margin.
            if (_graphics == null || Y + height > _page!.Height.Point - Margin)
            {
                // The previous page's graphics are disposed before the next page is drawn on.
                _graphics?.Dispose();
                _page = document.AddPage();
                _page.Size = PageSize.A4;
                _graphics = XGraphics.FromPdfPage(_page);
                Y = Margin;
            }

            return _graphics;
        }

        /// <summary>
        /// Disposes only the last page's graphics; earlier ones were disposed when the page
        /// changed.
        /// </summary>
        public void Dispose() => _graphics?.Dispose();
    }
}
