/*
 * Defines the JSON shapes read back from Scoro: a status-and-data envelope around tasks, projects,
 * time entries and the sign-in result. Status stays plain text, and the fields keep Scoro's names
 * through JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// Every Scoro answer: its status (OK or ERROR) and its data.
/// </summary>
public record ScoroResponse<T>([property: JsonPropertyName("status")] string Status, [property: JsonPropertyName("data")] T Data);

/// <summary>
/// RelatedUsers may be missing. With AssignedOnly, the tag updater then gives the task to no user.
/// </summary>
public record ScoroTaskDto(
    [property: JsonPropertyName("event_id")] int TaskId,
    [property: JsonPropertyName("event_name")] string Name,
    [property: JsonPropertyName("project_id")] int? ProjectId,
    [property: JsonPropertyName("project_name")] string? ProjectName,
    [property: JsonPropertyName("is_completed")] bool IsCompleted,
    [property: JsonPropertyName("related_users")] int[]? RelatedUsers);

public record ScoroProjectDto([property: JsonPropertyName("project_id")] int ProjectId, [property: JsonPropertyName("project_name")] string Name);

/// <summary>
/// The times and the duration stay as Scoro's strings; nothing in these records parses them.
/// </summary>
public record ScoroTimeEntryDto(
    [property: JsonPropertyName("time_entry_id")] int TimeEntryId,
    [property: JsonPropertyName("event_id")] int TaskId,
    [property: JsonPropertyName("user_id")] int UserId,
    [property: JsonPropertyName("description")] string? Description,
    [property: JsonPropertyName("start_datetime")] string StartDateTime,
    [property: JsonPropertyName("end_datetime")] string EndDateTime,
    [property: JsonPropertyName("duration")] string Duration);

/// <summary>
/// A signed-in Scoro user: its token and its settings, the user's id among them.
/// </summary>
public record UserToken([property: JsonPropertyName("token")] string Token, [property: JsonPropertyName("settings")] UserTokenSettings? Settings);

/// <summary>
/// When UserToken.Settings is null, this id is not available from the sign-in result.
/// </summary>
public record UserTokenSettings([property: JsonPropertyName("user_id")] int UserId);
