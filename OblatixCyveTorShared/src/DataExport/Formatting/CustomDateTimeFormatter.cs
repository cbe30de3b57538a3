using System.Globalization;
using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Shared.DataExport.Formatting;

public static class CustomDateTimeFormatter
{
    /// <summary>
    /// A time in the display date format with the hour as 13:05 or 1:05 PM.
    /// </summary>
    public static string Format(DateTime time, string dateFormat, DisplayHourFormat hourFormat) =>
        time.ToString(dateFormat + (hourFormat == DisplayHourFormat.Format24 ? " HH:mm" : " h:mm tt"), CultureInfo.InvariantCulture);
}
