/*
 * Wraps the Scoro JSON API: each public method builds a request body for a list, modify, delete or
 * authentication endpoint and hands it to one generic SendAsync. Apart from
 * TestApiKeyAuthentication, every method first loads the company account id, API key and subdomain
 * from a fresh settings snapshot. It throws InvalidOperationException when no configuration is
 * stored. CreateUrl joins the subdomain and endpoint path into the address. SendAsync unwraps the
 * response envelope, returning its Data or throwing HttpRequestException. List methods return a
 * single page per call, chosen by the caller's page argument.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.TimeProviders;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Settings;

namespace CyveTor.Server.Plugins.Scoro.DataAccess;

public class DataAccessApi
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ISecretEncryption _encryption;
    /// <summary>
    /// Read only in GetTaskAsync, where it fixes the upper bound of the completion window.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public DataAccessApi(IHttpClientFactory httpClientFactory, GlobalAppSettings globalAppSettings, ISecretEncryption encryption, TimeProvider timeProvider)
    {
        _httpClientFactory = httpClientFactory;
        _globalAppSettings = globalAppSettings;
        _encryption = encryption;
        _timeProvider = timeProvider;
    }

    public async Task<ScoroTaskDto[]> GetTasksForProjectsAsync(string[] projectNames, int page, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "tasks/list";

        // Every list body in this class carries the same trailing literals "eng" and 100; only the
        // filter type and its contents differ between methods.
        var content = JsonContent.Create(new ScoroRequest<GetTasksFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            new GetTasksFilter(projectNames),
            "eng",
            100));

        return await SendAsync<ScoroTaskDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// A null completedAfter drops filtering entirely and lists all tasks for the requested page.
    /// </summary>
    public async Task<ScoroTaskDto[]> GetTaskAsync(DateOnly? completedAfter, int page, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "tasks/list";
        
        HttpContent content;

        if (completedAfter != null)
        {
            // The date becomes midnight with an unspecified DateTime kind, so the "o" round-trip
            // string carries no offset or Z suffix.
            var fromDate = completedAfter.Value.ToDateTime(TimeOnly.MinValue).ToString("o");
            // The upper bound is midnight UTC two days after the current UTC date, so if today in
            // UTC is day D, entries up to the start of D+2 fall inside the window; this "o" string
            // ends in Z because the kind is Utc.
            var toDate = _timeProvider.GetUtcDateTimeNow().Date.AddDays(2).ToString("o");

            content = JsonContent.Create(new ScoroRequest<GetTasksByCompletedFilter>(
                configuration.CompanyAccountId,
                configuration.ApiKey,
                page,
                new GetTasksByCompletedFilter(new StartDateTimeFilter(fromDate, toDate)),
                "eng",
                100));
        }
        else
        {
            // NoFilter only fixes the generic type; the filter value itself is null.
            content = JsonContent.Create(new ScoroRequest<NoFilter>(
                configuration.CompanyAccountId,
                configuration.ApiKey,
                page,
                null,
                "eng",
                100));
        }

        return await SendAsync<ScoroTaskDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }
    
    public async Task<ScoroTaskDto[]> GetNotCompletedTaskAsync(int page, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "tasks/list";

        // The filter is built from the constant false; no caller input affects it.
        var content = JsonContent.Create(new ScoroRequest<GetTasksNotCompletedFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            new GetTasksNotCompletedFilter(false),
            "eng",
            100));

        return await SendAsync<ScoroTaskDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Same request shape as the unfiltered task list, sent to projects/list and read back as
    /// project DTOs.
    /// </summary>
    public async Task<ScoroProjectDto[]> GetProjectsAsync(int page, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "projects/list";
        
        var content = JsonContent.Create(new ScoroRequest<NoFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            null,
            "eng",
            100));

        return await SendAsync<ScoroProjectDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<ScoroTaskDto[]> GetTasksForCreatedRange(DateTime from, DateTime to, int page, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "tasks/list";
        
        // The from/to pair is converted by StartDateTimeFilter.FromDateTime, the same filter type
        // GetTaskAsync builds by hand from strings.
        var content = JsonContent.Create(new ScoroRequest<GetTasksByCreatedDateFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            new GetTasksByCreatedDateFilter(StartDateTimeFilter.FromDateTime(from, to)),
            "eng",
            100));

        return await SendAsync<ScoroTaskDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<ScoroTaskDto[]> GetTasksByIdsAsync(int page, int[] taskIds, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "tasks/list";

        var content = JsonContent.Create(new ScoroRequest<GetTasksByIdsFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            new GetTasksByIdsFilter(taskIds),
            "eng",
            100));

        return await SendAsync<ScoroTaskDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<ScoroTimeEntryDto[]> GetTimeEntriesForRangeAsync(
        DateTime from, 
        DateTime to, 
        int[] scoroUserIds, 
        int page, 
        CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "timeEntries/list";
        
        // Time entries use StartDateFilter rather than StartDateTimeFilter, and pair the range
        // with the list of user ids.
        var content = JsonContent.Create(new ScoroRequest<GetTimeEntriesFilter>(
            configuration.CompanyAccountId,
            configuration.ApiKey,
            page,
            new GetTimeEntriesFilter(StartDateFilter.FromDateTime(from, to), scoroUserIds),
            "eng",
            100));

        return await SendAsync<ScoroTimeEntryDto[]>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<ScoroTimeEntryDto> CreateTimeEntryAsync(ScoroTimeEntryRequest timeEntry, CancellationToken cancellationToken)
    {
        // Repeats GetConfiguration's lookup and null check inline, with the same exception and
        // message.
        var configuration = _globalAppSettings.GetSnapshot().GetScoroConfiguration(_encryption);

        if (configuration == null)
        {
            throw new InvalidOperationException("configuration not set");
        }

        const string endpoint = "timeEntries/modify";
        
        // The with expression yields a copy carrying the stored credentials, so the caller's
        // timeEntry keeps its own ApiKey and CompanyAccountId values.
        var content = JsonContent.Create(timeEntry with { ApiKey = configuration.ApiKey, CompanyAccountId = configuration.CompanyAccountId });

        return await SendAsync<ScoroTimeEntryDto>(
            HttpMethod.Post,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }
    
    public async Task ModifyTimeEntryAsync(ScoroTimeEntryRequest timeEntry, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        var content = JsonContent.Create(timeEntry with { ApiKey = configuration.ApiKey, CompanyAccountId = configuration.CompanyAccountId });
        
        // The id comes from timeEntry.Request; if Request is null the interpolation is empty and
        // the path ends in "timeEntries/modify/".
        await SendAsync(
            HttpMethod.Post,
            CreateUrl(configuration.SubDomain, $"timeEntries/modify/{timeEntry.Request?.TimeEntryId}"),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteTimeEntryAsync(int timeEntryId, CancellationToken cancellationToken)
    {
        var configuration = _globalAppSettings.GetSnapshot().GetScoroConfiguration(_encryption);

        if (configuration == null)
        {
            throw new InvalidOperationException("configuration not set");
        }
        
        // The body is the factory-built delete request plus credentials; the entry to delete is
        // named only by the id in the path.
        var content = JsonContent.Create(ScoroTimeEntryRequest.CreateDeleteRequest() with { ApiKey = configuration.ApiKey, CompanyAccountId = configuration.CompanyAccountId });

        await SendAsync(
            HttpMethod.Post,
            CreateUrl(configuration.SubDomain, $"timeEntries/delete/{timeEntryId}"),
            content,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<UserToken> AuthenticateAsync(string account, string password, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();

        const string endpoint = "userAuth/modify";
        
        // Sends the caller's account and password with the stored company account id; the
        // remaining arguments are fixed literals, and new object() serializes as an empty JSON
        // object.
        var content = JsonContent.Create(new ScoroUserAuthenticationRequest(
            configuration.CompanyAccountId,
            account,
            password,
            new object(),
            "eng",
            "computer",
            "My pc",
            "123456789987654321"));

        return await SendAsync<UserToken>(
            HttpMethod.Get,
            CreateUrl(configuration.SubDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Uses only the credentials passed in and never reads stored settings, so it can check a key
    /// that has not been saved. It succeeds if the task list call returns no ERROR status;
    /// otherwise SendAsync throws HttpRequestException.
    /// </summary>
    public async Task TestApiKeyAuthentication(string companyAccountId, string apiKey, string subDomain, CancellationToken cancellationToken)
    {
        const string endpoint = "tasks/list";
        
        // Requests page 1 with an empty project list; the returned data is discarded.
        var content = JsonContent.Create(new ScoroRequest<GetTasksFilter>(
            companyAccountId,
            apiKey,
            1,
            new GetTasksFilter([]),
            "eng",
            100));

        await SendAsync(
            HttpMethod.Get,
            CreateUrl(subDomain, endpoint),
            content,
            cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Shared by every public method: sends, deserializes the ScoroResponse&lt;T&gt; envelope, and
    /// either returns Data or throws.
    /// </summary>
    private async Task<T> SendAsync<T>(HttpMethod method, string url, HttpContent? content, CancellationToken cancellationToken)
    {
        // Disposing the request at the end of the method also disposes the content passed in, so a
        // content object cannot be reused for a second call.
        using var request = new HttpRequestMessage(method, url);

        request.Headers.Accept.ParseAdd("application/json");
        
        // A null content leaves the request without a body.
        if (content != null) request.Content = content;

        using var client = _httpClientFactory.CreateClient();
        // The HTTP status code is never checked; success or failure is judged only from the JSON
        // envelope.
        var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // ReadFromJsonAsync returns null when the body is the JSON literal null, which the next
        // check turns into an exception.
        var scoroResult = await response.Content.ReadFromJsonAsync<ScoroResponse<T>>(cancellationToken).ConfigureAwait(false);

        if (scoroResult == null)
        {
            throw new HttpRequestException($"No response from Scoro");
        }
        
        // A Status matched as ERROR by EqualsIgnoringCase is treated as failure; any other status
        // value counts as success.
        if (scoroResult.Status.EqualsIgnoringCase("ERROR"))
        {
            // The message includes the whole deserialized envelope serialized back through ToJson.
            throw new HttpRequestException($"Something went wrong.\nContent: {scoroResult.ToJson()}");
        }

        // Data is returned as deserialized; when the envelope has no data, the value may be null
        // or default even though T is not marked nullable.
        return scoroResult.Data;
    }
    
    /// <summary>
    /// For calls with no result: Data is read as object and dropped, but the null and ERROR checks
    /// still apply.
    /// </summary>
    private async Task SendAsync(HttpMethod method, string url, HttpContent? content, CancellationToken cancellationToken)
    {
        await SendAsync<object>(method, url, content, cancellationToken).ConfigureAwait(false);
    }

    // The address is the setting scoro.url, the subdomain put in for {0}.
    private string CreateUrl(string subDomain, string endpoint) =>
        string.Format(_globalAppSettings.GetSnapshot().Get<string?>("scoro.url") ?? "https://{0}.scoro.com/api/v2/", subDomain) + endpoint;

    /// <summary>
    /// Takes a new settings snapshot on every call, so no configuration is cached in this class.
    /// </summary>
    private Configuration GetConfiguration()
    {
        var configuration = _globalAppSettings.GetSnapshot().GetScoroConfiguration(_encryption);

        if (configuration == null)
        {
            throw new InvalidOperationException("configuration not set");
        }
        
        return configuration;
    }
}
