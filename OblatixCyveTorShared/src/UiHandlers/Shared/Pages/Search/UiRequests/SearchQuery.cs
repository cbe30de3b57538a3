namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// What a search looks for: the user's activities on the devices (EnvironmentIds) and timeline
/// types (all when null) in the days From..To, ending before MaxEndTime when it is set, matching
/// Filter (see QueryToActivityMatcher), at most MaxCount, with OnlyUntagged those no tag lies on.
/// </summary>
public record SearchQuery(int UserId, string[]? EnvironmentIds, string[]? TimelineTypes, DateOnly From, DateOnly To, DateTime? MaxEndTime, string? Filter, int? MaxCount, bool OnlyUntagged);
