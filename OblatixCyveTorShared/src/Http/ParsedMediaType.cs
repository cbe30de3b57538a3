using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Shared.Http;

/// <summary>
/// A media type such as "application/vnd.cyvetor.v3+json": the vendor subtype carries the API
/// version. Anything that is not a vendor type parses with IsVendorSubType false.
/// </summary>
public partial record ParsedMediaType(string MediaType, bool IsVendorSubType, int? ApiVersion)
{
    public const string VendorSubTypePrefix = "vnd.cyvetor";

    [GeneratedRegex(@"^vnd\.cyvetor(\.v(?<version>\d+))?(\+.*)?$", RegexOptions.IgnoreCase)]
    private static partial Regex VendorSubType();

    public static ParsedMediaType Parse(string value)
    {
        var mediaType = value.Split(';')[0].Trim();
        var slash = mediaType.IndexOf('/');
        var match = VendorSubType().Match(slash < 0 ? string.Empty : mediaType[(slash + 1)..]);

        if (!match.Success)
        {
            return new ParsedMediaType(mediaType, false, null);
        }

        var version = match.Groups["version"];
        return new ParsedMediaType(mediaType, true, version.Success && int.TryParse(version.Value, out var v) ? v : null);
    }
}
