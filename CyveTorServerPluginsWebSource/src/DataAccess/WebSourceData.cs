namespace CyveTor.Server.Plugins.WebSource.DataAccess;

/// <summary>
/// What a web source answers: {"groups": [{"groupId", "name", "color"}], "activities":
/// [{"groupId", "name", "startTime", "endTime"}]}, times ISO 8601 with their offset.
/// </summary>
public record WebSourceData(WebSourceGroup[]? Groups, WebSourceActivity[] Activities);

public record WebSourceGroup(string GroupId, string Name, string? Color);

public record WebSourceActivity(string? GroupId, string? Name, DateTimeOffset StartTime, DateTimeOffset EndTime);
