using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// A timesheet as a file; ExportType the number of Csv (0) or Excel (1).
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record ExportTimesheetRequest(
    DateOnly From,
    DateOnly To,
    int? TeamId,
    string[]? UserIds,
    string GroupBy,
    TotalTypeModel TotalBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    bool EnableRounding,
    long RoundAccuracyInSeconds,
    RoundingOptionModel RoundType,
    bool NeverRoundToZero,
    bool IncludeNotRounded,
    string Filter,
    bool OnlyBillable,
    int ExportType) : IRequest<FileStreamResponse>;
