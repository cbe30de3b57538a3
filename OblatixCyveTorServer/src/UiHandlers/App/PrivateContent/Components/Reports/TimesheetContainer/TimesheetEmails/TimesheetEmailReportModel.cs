/*
 * Holds a scheduled timesheet email report: its team and users, columns, totals, rounding, filter,
 * recipients, mailing schedule and attachment type.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

/// <summary>
/// Rounding accuracy is stored in seconds.
/// </summary>
public record TimesheetEmailReportModel(
    string? Id,
    string Name,
    int? TeamId,
    string[] UserIds,
    ColumnTypeModel[] ShowColumns,
    TotalTypeModel TotalBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    bool EnableRounding,
    bool NeverRoundToZero,
    bool IncludeNotRounded,
    long RoundAccuracyInSeconds,
    RoundingOptionModel RoundType,
    string Filter,
    bool OnlyBillable,
    string[] Recipients,
    string DateRange,
    ScheduleFrequencyModel MailingFrequency,
    int? Month,
    int? Day,
    int[] DaysOfWeek,
    TimeOnlyMinutes At,
    string AttachmentType);
