using System.Globalization;

namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A length of time in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds)
{
    public static TimeSpanSeconds Zero => new(0);

    public static TimeSpanSeconds FromSeconds(long seconds) => new(seconds);

    public static implicit operator long(TimeSpanSeconds timeSpan) => timeSpan.Seconds;

    public static implicit operator TimeSpanSeconds(TimeSpan timeSpan) => new((long)timeSpan.TotalSeconds);

    /// <summary>
    /// As hours and minutes (5400 seconds: 1:30), or as decimal hours with two decimals (1.50).
    /// </summary>
    public string ToTimeSpanString(FormatTimeSpanOptions options) => options.Format == TimeSpanFormat.Decimal
        ? (Seconds / 3600m).ToString("0.00", new NumberFormatInfo { NumberDecimalSeparator = options.DecimalSeparator })
        : $"{Seconds / 3600}:{Seconds % 3600 / 60:00}";
}
