/*
 * Turns a mail report's date range and its range type into display text. Format puts a translated
 * lowercase word in front of year and week ranges, and for all other types returns the same text
 * as FormatWithoutText. FormatWithoutText picks the date parts by range type and uses invariant
 * English month and day names.
 */
using System.Globalization;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.TranslationServices;
namespace Oblatix.CyveTor.Server.Mailing;

public static class DateRangeHelper
{
    public static string Format(MailingDateRangeType dateRangeType, Interval<DateOnly> range, Translation translation)
    {
        string result;
        switch (dateRangeType)
        {
            case MailingDateRangeType.Year:
                // Example: a year range starting on 2024-03-01 gives the translated word, a space,
                // then "2024".
                result = $"{translation.Mapper.GetValueOrDefault("yearLowercase")} " + FormatWithoutText(dateRangeType, range);
                break;
            case MailingDateRangeType.Week:
                result = $"{translation.Mapper.GetValueOrDefault("weekLowercase")} " + FormatWithoutText(dateRangeType, range);
                break;
            default:
                result = FormatWithoutText(dateRangeType, range);
                break;
        }

        return result;
    }

    public static string FormatWithoutText(MailingDateRangeType dateRangeType, Interval<DateOnly> range)
    {
        string result;
        switch (dateRangeType)
        {
            case MailingDateRangeType.Year:
                // Year, month and day text read only Start, so the interval's End has no effect on
                // them.
                result = range.Start.Year.ToString();
                break;

            case MailingDateRangeType.Month:
                // Example: a start of 2025-03-10 gives "March, 2025".
                result = $"{range.Start.ToString("MMMM", DateTimeFormatInfo.InvariantInfo)}, {range.Start.Year}";
                break;

            case MailingDateRangeType.Week:
                // Week and Custom give identical text, for example "Mon, Jan 06, 2025 - Sun, Jan
                // 12, 2025".
                result = $"{range.Start.ToString("ddd, MMM dd, yyyy", DateTimeFormatInfo.InvariantInfo)} - {range.End.ToString("ddd, MMM dd, yyyy", DateTimeFormatInfo.InvariantInfo)}";
                break;

            case MailingDateRangeType.Day:
                result = range.Start.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture) ?? "";
                break;

            case MailingDateRangeType.Custom:
                result = $"{range.Start.ToString("ddd, MMM dd, yyyy", DateTimeFormatInfo.InvariantInfo)} - {range.End.ToString("ddd, MMM dd, yyyy", DateTimeFormatInfo.InvariantInfo)}";
                break;

            default:
                // Any type not handled above throws here, including a value outside the defined
                // enum members. Format reaches this through its default branch as well.
                throw new ArgumentException("Mail date range type not recognized.");
        }

        return result;
    }
}
