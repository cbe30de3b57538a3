using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;

/// <summary>
/// What the categories reports are made of: the time by user, day, hour and category (GroupId),
/// the translation, and the timelines read.
/// </summary>
public record CategoriesSourceData(UserHourGroupTime<int>[] Times, Translation Translation, Func<Timeline, bool> TimelineFilter);

public class CategoriesSourceDataService(UserHourGroupTimeReader userHourGroupTimeReader, TranslationCache translationCache)
{
    public async Task<CategoriesSourceData> GetAsync(DateOnly from, DateOnly to, int[] userIds, int? teamId, string? daysOfWeek, string? hoursOfDay,
        CancellationToken cancellationToken)
    {
        var (times, timelineFilter) = await userHourGroupTimeReader.GetReportAsync(from, to, userIds.Select(u => u.ToString()).ToArray(), teamId, daysOfWeek, hoursOfDay,
            a => a.CategoryId, CategoryIds.Ignore, cancellationToken).ConfigureAwait(false);
        return new CategoriesSourceData(times, await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false), timelineFilter);
    }
}
