/*
 * Answers a view-level UI request for one page of top application groups, each labelled with its
 * category, with StartAt as the offset and a page size of 50. The handler gathers a settings
 * snapshot, a translation, categories keyed by id and the productivity assignments excluding
 * browsers, then hands them to the top-groups service. When any assignment has an assignee, it
 * passes an empty key map and the assignee flag instead of a group-to-category map. The service
 * result is the page of models built by the projection lambda, which attaches the category name
 * and colour, the total seconds as a time span, the group type, key, colour and an icon hash (null
 * when the group has no 16-pixel icon).
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record GetCategoriesByTopApplicationsRequest(
    DateOnly From,
    DateOnly To,
    string[] UserIds,
    int? TeamId,
    string DaysOfWeek,
    string HoursOfDay,
    int StartAt,
    string? Filter,
    int[]? CategoryIds
) : IRequest<GetCategoriesByTopApplicationsResponse>;

public record GetCategoriesByTopApplicationsResponse(CategoriesByTopApplicationsModel[] Items);

public class GetCategoriesByTopApplicationsRequestHandler(
  ProductivityAssignmentsReader productivityAssignmentsReader,
  GlobalAppSettings globalAppSettings,
  TranslationCache translationCache,
  ProductivityAndCategoriesTopGroupsService productivityAndCategoriesTopGroupsService)
  : IRequestHandler<GetCategoriesByTopApplicationsRequest, GetCategoriesByTopApplicationsResponse>
{
  public async Task<GetCategoriesByTopApplicationsResponse> Handle(
    GetCategoriesByTopApplicationsRequest request,
    CancellationToken cancellationToken)
  {
    var snapshot = globalAppSettings.GetSnapshot();
    var translation = await translationCache.GetTranslationAsync(false, cancellationToken);
    // ToDictionary throws on duplicate category ids. The keys double as the default category
    // filter, and the projection's indexer lookups throw KeyNotFoundException for any category id
    // missing here.
    var categoriesById = snapshot.GetCategories(translation).ToDictionary(c => c.Id);
    var productivityAssignments = await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
    var assignments = productivityAssignments.AllExcludingBrowsers;
    // A single assignment with a non-null assignee is enough to switch off the group-key map
    // below.
    var hasAssignees = assignments.Any(a => a.Key.Assignee != null);
    // Group keys are lowercased with the invariant culture so lookups ignore case. Two keys
    // differing only in case, such as "Word" and "word", make ToDictionary throw on the duplicate
    // key.
    var categoriesByNormalizedGroupKey = hasAssignees
      ? new Dictionary<string, int?>()
      : assignments
        .ToDictionary(
          a => a.Key.Group.Key.ToLowerInvariant(),
          a => a.Value.CategoryId);
    // Asks for at most 50 groups. Groups whose category is Ignore are passed as the excluded
    // category, and only categories listed in the request (all of them, when none are listed) are kept.
    var groups = await productivityAndCategoriesTopGroupsService.GetTopGroupsAsync(
      request.From,
      request.To,
      request.UserIds,
      request.TeamId,
      AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
      request.HoursOfDay,
      request.Filter,
      request.StartAt,
      50,
      categoriesByNormalizedGroupKey,
      hasAssignees,
      a => a.CategoryId,
      CategoryIds.Ignore,
      request.CategoryIds?.ToHashSet() ?? categoriesById.Keys.ToHashSet(),
      (group, categoryId) => new CategoriesByTopApplicationsModel(
        group.Group.Name,
        categoriesById[categoryId].Name,
        categoriesById[categoryId].Color,
        TimeSpanSeconds.FromSeconds(group.TotalSeconds),
        (int)group.Group.CommonKey.ReportGroupType,
        group.Group.Key,
        group.Group.Icon16 == null ? null : HashHelper.GetIconHash(group.Group.Icon16),
        group.Group.Color),
      cancellationToken).ConfigureAwait(false);
    // The service already returns the finished model array, so it is wrapped directly as the
    // response Items.
    return new GetCategoriesByTopApplicationsResponse(groups);
  }
}
