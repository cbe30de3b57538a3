using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// What the productivity reports are made of: the time by user, day, hour and productivity
/// (GroupId), the translation, and the timelines read.
/// </summary>
public record ProductivitySourceData(UserHourGroupTime<ProductivityType>[] Times, Translation Translation, Func<Timeline, bool> RestrictToAllowedApplicationsFilter);

public class ProductivityRequestSourceDataReader(UserHourGroupTimeReader userHourGroupTimeReader, TranslationCache translationCache)
{
    /// <summary>
    /// Each user id is read with TeamMember.Parse, so "5;pc1" stands for user 5.
    /// </summary>
    public async Task<ProductivitySourceData> GetAsync(IProductivityRequest request, CancellationToken cancellationToken = default)
    {
        var (times, timelineFilter) = await userHourGroupTimeReader.GetReportAsync(request.From, request.To,
            request.UserIds?.Select(u => TeamMember.Parse(u).UserId.ToString()).ToArray(), request.TeamId, request.DaysOfWeek, request.HoursOfDay,
            a => a.ProductivityType, ProductivityType.Ignore, cancellationToken).ConfigureAwait(false);
        return new ProductivitySourceData(times, await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false), timelineFilter);
    }
}
