/*
 * Fetches country lists and public holidays from the configured holiday service and parses the
 * JSON arrays it returns. Each request reads the service URL from the global settings again, so a
 * changed setting applies to the next call.
 */
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// The public-holiday service at the setting workFreeDays.url (https://date.nager.at unless set):
/// its countries (api/v3/AvailableCountries) and the holidays of a country for a year
/// (api/v3/PublicHolidays/{year}/{countryCode}).
/// </summary>
public class WorkFreeDaysHttpClient(GlobalAppSettings appSettings)
{
    /// <summary>
    /// A single static client with a 30-second timeout is shared by every instance.
    /// </summary>
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public async Task<WorkFreeDaysCountry[]> GetCountries(CancellationToken cancellationToken)
    {
        var countries = await GetAsync("api/v3/AvailableCountries", cancellationToken).ConfigureAwait(false);
        return countries.Select(c => new WorkFreeDaysCountry((string) c["name"]!, (string) c["countryCode"]!)).ToArray();
    }

    /// <summary>
    /// Both years are included. When fromYear equals toYear there is one request, and when fromYear
    /// is greater there are none and the result is empty.
    /// </summary>
    public async Task<WorkDayWithName[]> GetWorkFreeDaysForYearsRange(int fromYear, int toYear, string countryCode, CancellationToken cancellationToken)
    {
        var days = new List<WorkDayWithName>();
        for (var year = fromYear; year <= toYear; year++)
        {
            // The country code is escaped so it stays a single path segment.
            var holidays = await GetAsync($"api/v3/PublicHolidays/{year}/{Uri.EscapeDataString(countryCode)}", cancellationToken).ConfigureAwait(false);
            // Each date must match WorkFreeDayDateFormat exactly, or ParseExact throws.
            days.AddRange(holidays.Select(h => new WorkDayWithName(DateOnly.ParseExact((string) h["date"]!, WorkFreeDaysService.WorkFreeDayDateFormat), (string) h["name"]!)));
        }

        return days.ToArray();
    }

    private async Task<JArray> GetAsync(string path, CancellationToken cancellationToken)
    {
        var url = appSettings.GetSnapshotForGlobalScope().Get<string?>("workFreeDays.url") ?? "https://date.nager.at";
        // Trimming the trailing slash from the base URL avoids a double slash before the path. A
        // response that is not a JSON array makes JArray.Parse throw.
        return JArray.Parse(await HttpClient.GetStringAsync($"{url.TrimEnd('/')}/{path}", cancellationToken).ConfigureAwait(false));
    }
}
