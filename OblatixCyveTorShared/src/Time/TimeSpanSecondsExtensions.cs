using System.Globalization;

namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// How a duration is written: as decimal hours with the decimal separator (two places, or one),
/// or as hours and minutes (with seconds when asked); hours go on past 24 or turn into days
/// ("1d 2:00"); ZeroText stands for a zero duration when given; with ShowUnit an "h" follows.
/// </summary>
public record FormatTimeSpanOptions(string DecimalSeparator, TimeSpanFormat Format, string? ZeroText = null, bool ShowSeconds = false, bool ShowUnit = false, bool TwoDecimals = true,
    bool HoursPast24 = true);

public static class TimeSpanSecondsExtensions
{
    extension(TimeSpanSeconds time)
    {
        public double TotalHours => time.Seconds / 3600.0;

        public string ToTimeSpanString(FormatTimeSpanOptions options)
        {
            if (time.Seconds == 0 && options.ZeroText != null)
            {
                return options.ZeroText;
            }

            var span = TimeSpan.FromSeconds(Math.Abs(time.Seconds));
            var sign = time.Seconds < 0 ? "-" : "";
            var text = options.Format == TimeSpanFormat.Decimal
                ? span.TotalHours.ToString(options.TwoDecimals ? "0.00" : "0.0", CultureInfo.InvariantCulture).Replace(".", options.DecimalSeparator)
                : (options.HoursPast24 || span.Days == 0 ? $"{(long)span.TotalHours}" : $"{span.Days}d {span.Hours}") + $":{span.Minutes:00}" + (options.ShowSeconds ? $":{span.Seconds:00}" : "");
            return sign + text + (options.ShowUnit ? " h" : "");
        }
    }

    /// <summary>
    /// The durations added up.
    /// </summary>
    public static TimeSpanSeconds Sum<T>(this IEnumerable<T> source, Func<T, TimeSpanSeconds> selector) => new(source.Sum(item => selector(item).Seconds));
}
