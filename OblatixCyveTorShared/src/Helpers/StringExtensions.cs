namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// Null-safe: two nulls are equal, a null and a string are not.
    /// </summary>
    public static bool EqualsIgnoringCase(this string? value, string? other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Splits at the last separator: "10.0.0.0/8" gives ("10.0.0.0", "8"). Without the separator
    /// the whole value is the first part and the second is null.
    /// </summary>
    public static Tuple<string, string?> SplitLast(this string value, string separator)
    {
        var index = value.LastIndexOf(separator, StringComparison.Ordinal);

        return index < 0
            ? Tuple.Create<string, string?>(value, null)
            : Tuple.Create<string, string?>(value[..index], value[(index + separator.Length)..]);
    }

    /// <summary>
    /// The lines of the text, whatever line breaks it has.
    /// </summary>
    public static string[] SplitIntoLines(this string value, StringSplitOptions options = StringSplitOptions.None)
    {
        return value.Split(["\r\n", "\r", "\n"], options);
    }

    /// <summary>
    /// The host of an address: "https://time.example.com:8443/" gives "time.example.com"; a value
    /// that is no address is its own name.
    /// </summary>
    public static string GetDeviceNameFromUrl(this string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
    }

    /// <summary>
    /// "ManageTags" gives "manageTags".
    /// </summary>
    public static string ToCamelCase(this string value)
    {
        return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
    }
}
