using System.Globalization;
using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

/// <summary>
/// The name of a screenshot file says when it was taken (with the clock's offset), its size in
/// pixels when known, its size in bytes and whether the application had changed since the one
/// before: "20270111T083000+0200_1920x1080_84512_1.jpg"; a thumbnail has "_thumb" before its
/// extension.
/// </summary>
public static partial class CaptureFileHelper
{
    [GeneratedRegex(@"^(?<time>\d{8}T\d{6}[+-]\d{4})_(?<width>\d*)x(?<height>\d*)_(?<size>\d+)_(?<changed>[01])(?<thumb>_thumb)?\.(?<ext>\w+)$")]
    private static partial Regex FileName();

    public static string CreateFileName(DateTimeOffset time, int? width, int? height, long size, bool applicationChanged, string extension, bool thumbnail = false) =>
        $"{time.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)}{(time.Offset < TimeSpan.Zero ? "-" : "+")}{time.Offset:hhmm}_{width}x{height}_{size}_{(applicationChanged ? 1 : 0)}{(thumbnail ? "_thumb" : "")}.{extension}";

    public static bool TryParseFileName(string fileName, out DateTimeOffset time, out int? width, out int? height, out long size, out bool applicationChanged, out string extension,
        out bool thumbnail)
    {
        var match = FileName().Match(fileName);
        time = default;
        (width, height, size, applicationChanged, extension, thumbnail) = (null, null, 0, false, "", false);
        if (!match.Success || !DateTimeOffset.TryParseExact(match.Groups["time"].Value, "yyyyMMdd'T'HHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
        {
            return false;
        }

        width = int.TryParse(match.Groups["width"].Value, out var w) ? w : null;
        height = int.TryParse(match.Groups["height"].Value, out var h) ? h : null;
        size = long.Parse(match.Groups["size"].Value, CultureInfo.InvariantCulture);
        applicationChanged = match.Groups["changed"].Value == "1";
        extension = match.Groups["ext"].Value;
        thumbnail = match.Groups["thumb"].Success;
        return true;
    }
}
