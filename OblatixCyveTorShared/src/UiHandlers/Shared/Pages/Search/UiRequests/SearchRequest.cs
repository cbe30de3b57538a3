using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;

/// <summary>
/// The current user's activities on the devices and timeline types (all when not given) in the
/// days From..To, matching Filter, the latest first, a page (MaxCount, 100 unless given) at a time
/// with the day of each; MaxEndTime, from the last item, asks for the next page.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record SearchRequest(SearchParams Params) : IRequest<IAsyncEnumerable<SearchResponseItem>>;

public record SearchParams(string[]? Devices, string[]? TimelineTypes, DateOnly From, DateOnly To, DateTime? MaxEndTime, string? Filter, int? MaxCount, bool OnlyUntagged, bool WaitForReport);

/// <summary>
/// An item of a search answer: a day, an activity, or at the end the query of the next page.
/// </summary>
public abstract record SearchResponseItem(string ItemType);

public record SearchResponseDateItem(DateOnly Date) : SearchResponseItem("Date");

public record SearchResponseActivityItem(string TimelineKey, int ActivityId, string TimelineType, string TimelineTypeName, string EnvironmentId, string? Name, DateTimeOffset StartTime,
    DateTimeOffset EndTime, Dictionary<string, object?> Values) : SearchResponseItem("Activity")
{
    /// <summary>
    /// The activity with its values but its times, and its timeline type in the user's language.
    /// </summary>
    public static SearchResponseActivityItem Create(ActivityReportActivity activity, ITranslation? translation) =>
        new(activity.Timeline.TimelineKey, activity.ActivityId, activity.Timeline.Schema.Type.Name, translation?.Translate(activity.Timeline.Schema.Type.Name) ?? activity.Timeline.Schema.Type.Name,
            activity.Timeline.EnvironmentId, activity.Name, activity.StartTime, activity.EndTime,
            activity.Values.Properties().Where(p => p.Name is not ("start" or "end")).ToDictionary(p => p.Name, p => p.Value.ToObject<object?>()));
}

public record SearchResponseLoadMoreItem(SearchQuery? Query) : SearchResponseItem("LoadMore");
