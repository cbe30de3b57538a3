/*
 * Builds a downloadable export of top applications with their categories and total time. It loads
 * translated categories and non-browser productivity assignments. It then passes the filters, a
 * group-to-category map, header texts and row builders to
 * ProductivityAndCategoriesTopGroupsService and returns that service's file stream unchanged. Each
 * row carries the localized category name and a time formatted by the display settings.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public class ExportCategoriesByTopApplicationsRequestHandler(
  ProductivityAssignmentsReader productivityAssignmentsReader,
  ProductivityAndCategoriesTopGroupsService productivityAndCategoriesTopGroupsService,
  GlobalAppSettings globalAppSettings,
  TranslationCache translationCache)
  : IRequestHandler<ExportCategoriesByTopApplicationsRequest, FileStreamResponse>
{
  public async Task<FileStreamResponse> Handle(ExportCategoriesByTopApplicationsRequest request,
    CancellationToken cancellationToken)
  {
    var snapshot = globalAppSettings.GetSnapshot();

    var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
    // Category lookup by id with translated names, which createModel reads for each exported
    // group.
    var categoriesById = snapshot.GetCategories(translation).ToDictionary(c => c.Id);

    var productivityAssignments = await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
    var assignments = productivityAssignments.AllExcludingBrowsers;

    // Category per product
    var hasCustomAssignments = assignments.Any(a => a.Key.Assignee is not null);
    // If any assignment is tied to an assignee, an empty map is passed and the flag tells the
    // service so. Otherwise group keys are lowercased, so two keys that differ only in case make
    // ToDictionary throw.
    var categoryIdsByGroupKey = hasCustomAssignments
      ? new Dictionary<string, int?>()
      : assignments
        .ToDictionary(a => a.Key.Group.Key.ToLowerInvariant(), a => a.Value.CategoryId);

    var translationForExport = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
    var snapshotForExport = globalAppSettings.GetSnapshot();
    // The separator and format decide both the time text and whether that text can become a
    // number.
    var decimalSeparator = snapshotForExport.GetDisplayDecimalSeparator();
    var timeSpanFormat = snapshotForExport.GetDisplayStatisticsTimeSpanFormat();

    // Header texts come from translation keys and fall back to English when a key is absent.
    var translatedHeaders = new object[]
    {
      translationForExport.Mapper.GetValueOrDefault("name") ?? "Name",
      translationForExport.Mapper.GetValueOrDefault("categories.category") ?? "Category",
      translationForExport.Mapper.GetValueOrDefault("total") ?? "Total"
    };

    var response = await productivityAndCategoriesTopGroupsService.ExportTopGroupsAsync(
      request.From,
      request.To,
      request.UserIds,
      request.TeamId,
      AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
      request.HoursOfDay,
      request.Filter,
      request.StartAt,
      categoryIdsByGroupKey,
      hasCustomAssignments,
      getActivityType: a => a.CategoryId,
      ignoreActivityType: CategoryIds.Ignore,
      request.CategoryIds.ToHashSet(),
      createModel: (group, categoryId) => new CategoriesByTopApplicationsExportModel(
        group.Group.Name,
        categoriesById[categoryId].Name,
        TimeSpanSeconds.FromSeconds(group.TotalSeconds)),
      (ExportType)request.ExportType,
      translatedHeaders,
      group =>
      {
        var timeString = group.TotalTime.ToTimeSpanString(
          new FormatTimeSpanOptions(
            DecimalSeparator: decimalSeparator,
            Format: timeSpanFormat));

        // In Decimal format the time text is parsed with the display separator so the cell holds a
        // number. For example, "1,5" with the separator "," becomes 1.5. In every other case the
        // cell keeps the text.
        return [
          group.Name,
          group.CategoryName,
          timeSpanFormat == TimeSpanFormat.Decimal &&
          decimal.TryParse(timeString, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = decimalSeparator }, out var timeDecimal)
            ? timeDecimal
            : timeString
        ];
      },
      cancellationToken).ConfigureAwait(false);

    return response;
  }
}
