/*
 * Defines the request for the productivity overview, which carries an optional filter, and its
 * response of type names plus one report row per top group.
 */
#nullable enable

using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

/// <summary>
/// The attribute marks the request as needing View access.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetProductivityAssignmentsRequest(string? Filter) : IRequest<GetProductivityAssignmentsResponse>;

public record GetProductivityAssignmentsResponse(ProductivityTypeNameModels[] ProductivityTypeNames, GroupReportModel[] Groups);

public record GroupReportModel(int GroupType, string Key, string Name, string Color, bool HasIcon, ProductivityTypeModel? ProductivityType, int? CategoryId, int NoOfCustomAssignments, TimeSpanSeconds TotalSeconds)
{
    /// <summary>
    /// The group's report type is stored as its int value, and its total time is copied into
    /// TotalSeconds.
    /// </summary>
    public static GroupReportModel Create(TopGroup group, Oblatix.CyveTor.Shared.ProductivityAndCategories.ProductivityType? productivityType, int? categoryId, int noOfCustomAssignments)
        => new(group.ReportGroupType.ToIntValue(), group.Key, group.Name, group.Color, group.HasIcon, productivityType.ToProductivityTypeModel(), categoryId, noOfCustomAssignments, group.TotalTime);
}
