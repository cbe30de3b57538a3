using System.Globalization;

namespace Oblatix.CyveTor.Shared.Time.Json;

/// <summary>
/// Dates as JSON writes them: 2027-01-11.
/// </summary>
public static class DateOnlyJson
{
    public static string Serialize(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
