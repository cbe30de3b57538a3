using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// A timesheet as tab-separated text; GroupBy the column names joined by commas.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record CopyTimeSheetToClipboardRequest(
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
    bool OnlyBillable) : IRequest<CopyTimeSheetToClipboardResponse>;

/// <summary>
/// The text; null when no time matches.
/// </summary>
public record CopyTimeSheetToClipboardResponse(string? Text);
