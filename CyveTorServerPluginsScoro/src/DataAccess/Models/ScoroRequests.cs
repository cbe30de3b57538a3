/*
 * Defines the JSON bodies sent to the Scoro API: a generic list request carrying credentials,
 * paging and one filter record, the filter shapes, the request that creates, changes or deletes a
 * time entry, and the user sign-in request. The JsonPropertyName attributes fix the wire names. A
 * C# property can be renamed freely, but changing an attribute changes what Scoro receives.
 */
using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// The body of a Scoro list request: the credentials, one page of PerPage items and the filter.
/// </summary>
public record ScoroRequest<TFilter>(
    [property: JsonPropertyName("company_account_id")] string CompanyAccountId,
    [property: JsonPropertyName("apiKey")] string ApiKey,
    [property: JsonPropertyName("page")] int Page,
    [property: JsonPropertyName("filter")] TFilter? Filter,
    [property: JsonPropertyName("lang")] string Lang,
    [property: JsonPropertyName("per_page")] int PerPage);

/// <summary>
/// Used as TFilter when a list needs no filter. Because Filter is nullable, the request can also
/// carry null in its place.
/// </summary>
public record NoFilter;

public record GetTasksFilter([property: JsonPropertyName("project_name")] string[] ProjectNames);

public record GetTasksByCompletedFilter([property: JsonPropertyName("datetime_completed")] StartDateTimeFilter DateTimeCompleted);

/// <summary>
/// Serializes as an is_completed flag, so passing false asks for the open tasks.
/// </summary>
public record GetTasksNotCompletedFilter([property: JsonPropertyName("is_completed")] bool IsCompleted);

public record GetTasksByCreatedDateFilter([property: JsonPropertyName("created_date")] StartDateTimeFilter CreatedDate);

/// <summary>
/// Scoro names tasks events, hence event_id here, in the time entry data and in the task DTO.
/// </summary>
public record GetTasksByIdsFilter([property: JsonPropertyName("event_id")] int[] TaskIds);

/// <summary>
/// Filters on days rather than exact times; see StartDateFilter below.
/// </summary>
public record GetTimeEntriesFilter(
    [property: JsonPropertyName("start_datetime")] StartDateFilter StartDateTime,
    [property: JsonPropertyName("user_id")] int[] UserIds);

/// <summary>
/// A range of times, ISO 8601 texts.
/// </summary>
public record StartDateTimeFilter([property: JsonPropertyName("from_date")] string FromDate, [property: JsonPropertyName("to_date")] string ToDate)
{
    /// <summary>
    /// The "o" round-trip format keeps each value's Kind. A UTC time ends in Z, a local one carries
    /// its offset and an unspecified one has neither, so callers decide the meaning by the Kind
    /// they pass.
    /// </summary>
    public static StartDateTimeFilter FromDateTime(DateTime from, DateTime to) => new(from.ToString("o"), to.ToString("o"));
}

/// <summary>
/// A range of dates, from the day of from to the day of to.
/// </summary>
public record StartDateFilter([property: JsonPropertyName("from_date")] string FromDate, [property: JsonPropertyName("to_date")] string ToDate)
{
    /// <summary>
    /// Only the day is written. The time of day and the Kind of from and to are dropped.
    /// </summary>
    public static StartDateFilter FromDateTime(DateTime from, DateTime to) => new(from.ToString("yyyy-MM-dd"), to.ToString("yyyy-MM-dd"));
}

/// <summary>
/// A time entry to create (no TimeEntryId in Request), to change, or (with no Request) to delete.
/// </summary>
public record ScoroTimeEntryRequest(
    [property: JsonPropertyName("request")] ScoroTimeEntryRequestData? Request,
    [property: JsonPropertyName("lang")] string Lang = "eng")
{
    /// <summary>
    /// Not among the positional parameters and init-only, so the credentials can be set only in an
    /// object initializer or a with expression.
    /// </summary>
    [JsonPropertyName("apiKey")]
    public string? ApiKey { get; init; }

    [JsonPropertyName("company_account_id")]
    public string? CompanyAccountId { get; init; }

    /// <summary>
    /// The cast makes null bind to the primary constructor. An uncast null would also fit the
    /// record's copy constructor, which is accessible inside the type.
    /// </summary>
    public static ScoroTimeEntryRequest CreateDeleteRequest() => new((ScoroTimeEntryRequestData?)null);
}

/// <summary>
/// TimeEntryId is null for a new entry; the sync sets it from its stored record to change one. The
/// times and Duration are preformatted strings built by ScoroTimeEntriesSync.
/// </summary>
public record ScoroTimeEntryRequestData(
    [property: JsonPropertyName("time_entry_id")] int? TimeEntryId,
    [property: JsonPropertyName("event_id")] int TaskId,
    [property: JsonPropertyName("user_id")] int UserId,
    [property: JsonPropertyName("description")] string? Description,
    [property: JsonPropertyName("start_datetime")] string StartDateTime,
    [property: JsonPropertyName("end_datetime")] string EndDateTime,
    [property: JsonPropertyName("duration")] string Duration,
    [property: JsonPropertyName("time_entry_type")] string TimeEntryType = "task");

/// <summary>
/// Request is typed as object, so whatever is passed is serialized with its own runtime shape.
/// </summary>
public record ScoroUserAuthenticationRequest(
    [property: JsonPropertyName("company_account_id")] string CompanyAccountId,
    [property: JsonPropertyName("username")] string Username,
    [property: JsonPropertyName("password")] string Password,
    [property: JsonPropertyName("request")] object Request,
    [property: JsonPropertyName("lang")] string Lang,
    [property: JsonPropertyName("device_type")] string DeviceType,
    [property: JsonPropertyName("device_name")] string DeviceName,
    [property: JsonPropertyName("device_id")] string DeviceId);
