/*
 * Builds a downloadable table of top applications with their productivity type and total time. The
 * handler reads the current productivity assignments, a translation and the display time settings.
 * It then hands the query parameters, a lookup of productivity type by lowercase group key and two
 * callbacks to the top-groups service. The first callback turns each group total into an export
 * model, and the second turns that model into a row of cells. The header and productivity labels
 * come from the translation, with English fallbacks.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using ProductivityType = Oblatix.CyveTor.Shared.ProductivityAndCategories.ProductivityType;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.DataExport;
using System.Globalization;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// One exported row; TotalTime is built from the group's total seconds by
/// TimeSpanSeconds.FromSeconds in the model factory below.
/// </summary>
public record ProductivityByTopApplicationsExportModel(string Name, ProductivityType ProductivityType, TimeSpanSeconds TotalTime) : ITopApplicationsModel;

/// <summary>
/// Dependencies come through the primary constructor, and the handler keeps no fields of its own
/// between calls.
/// </summary>
public class ExportProductivityByTopApplicationsRequestHandler(
    ProductivityAssignmentsReader productivityAssignmentsReader,
    ProductivityAndCategoriesTopGroupsService productivityAndCategoriesTopGroupsService,
    GlobalAppSettings globalAppSettings,
    TranslationCache translationCache
) : IRequestHandler<ExportProductivityByTopApplicationsRequest, FileStreamResponse>
{
    public async Task<FileStreamResponse> Handle(ExportProductivityByTopApplicationsRequest request, CancellationToken cancellationToken)
    {
        // Get all current assignments and use the productivity type set there for every group
        var productivityAssignments = await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        var assignments = productivityAssignments.AllExcludingBrowsers;
        // A key with a non-null Assignee is a per-assignee assignment; if any exists, the lookup
        // below stays empty and only the flag tells the service.
        var hasCustomAssignments = assignments.Any(a => a.Key.Assignee != null);
        // Keys are lowercased, so two group keys that match after lowercasing would make
        // ToDictionary throw.
        var productivityTypeByGroupKey = hasCustomAssignments
            ? new Dictionary<string, ProductivityType?>()
            : assignments.ToDictionary(
                a => a.Key.Group.Key.ToLowerInvariant(),
                a => a.Value.ProductivityType
            );

        // Both callbacks capture this translation and the format options below, so they must exist
        // before the export call.
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken);
        
        var applicationSettings = globalAppSettings.GetSnapshot();
        // The separator and format chosen here also decide whether the row callback parses the
        // time text as a decimal.
        var timeFormatOptions = new FormatTimeSpanOptions(
            DecimalSeparator: applicationSettings.GetDisplayDecimalSeparator(),
            Format: applicationSettings.GetDisplayStatisticsTimeSpanFormat(),
            null!,
            false,
            false,
            true,
            true
        );

        // Three columns, in the same order as the cells returned by the row callback.
        var header = new object[]
        {
            translation.Mapper.GetValueOrDefault("name") ?? "Name",
            translation.Mapper.GetValueOrDefault("productivitySection.title") ?? "Productivity",
            translation.Mapper.GetValueOrDefault("total") ?? "Total"
        };

        // The selected ProductivityTypeModel values become a set of ProductivityType, and the
        // model factory pairs each group with the productivity type the service gives it.
        var response = await productivityAndCategoriesTopGroupsService.ExportTopGroupsAsync(
            request.From,
            request.To,
            request.UserIds,
            request.TeamId,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
            request.HoursOfDay,
            request.Filter,
            request.StartAt,
            productivityTypeByGroupKey,
            hasCustomAssignments,
            a => a.ProductivityType,
            ProductivityType.Ignore,
            request.ProductivityTypes.Select(t => t.ToProductivityType()).ToHashSet(),
            (CommonGroupTotalSeconds group, ProductivityType productivityType) => new ProductivityByTopApplicationsExportModel(
                group.Group.Name, 
                productivityType, 
                TimeSpanSeconds.FromSeconds(group.TotalSeconds)
            ),
            (ExportType)request.ExportType,
            header,
            group =>
            {
                var timeSpanString = group.TotalTime.ToTimeSpanString(timeFormatOptions);
                
                // For decimal mode, try to parse as decimal for proper Excel formatting
                object timeValue = timeSpanString;
                // Only the Decimal format is converted; for other formats the cell stays as text.
                if (timeFormatOptions.Format == TimeSpanFormat.Decimal)
                {
                    // The parse uses the display separator, so with "." as separator the text
                    // "1.5" becomes 1.5m; if parsing fails, the original string is kept.
                    var numberFormat = new NumberFormatInfo { NumberDecimalSeparator = timeFormatOptions.DecimalSeparator };
                    if (decimal.TryParse(timeSpanString, numberFormat, out var decimalValue))
                    {
                        timeValue = decimalValue;
                    }
                }
                
                // Cells follow the header order: name, translated productivity label, time.
                return
                [
                    group.Name,
                    GetProductivityTypeText(group.ProductivityType, translation),
                    timeValue
                ];
            },
            cancellationToken
        ).ConfigureAwait(false);

        return response;
    }
    
    private string GetProductivityTypeText(ProductivityType productivityType, Translation translation)
    {
        // Only Productive and Unproductive have labels; Ignore throws InvalidOperationException
        // and any other value throws ArgumentException, failing the whole export.
        var key = productivityType switch
        {
            ProductivityType.Productive => "productivitySection.productive",
            ProductivityType.Unproductive => "productivitySection.unproductive",
            ProductivityType.Ignore => throw new InvalidOperationException("Ignore productivity type is not valid for exporting"),
            _ => throw new ArgumentException($"Invalid productivity type: {productivityType}", nameof(productivityType))
        };

        // When the translation lacks the key, the enum name, for example "Unproductive", is
        // written instead.
        return translation.Mapper.GetValueOrDefault(key) ?? productivityType.ToString();
    }
}
