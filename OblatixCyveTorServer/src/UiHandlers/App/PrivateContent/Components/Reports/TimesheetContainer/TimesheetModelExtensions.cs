/*
 * Converts between the UI's timesheet enums and the numbers or strings that saved timesheets hold,
 * using plain casts and Enum.Parse.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <summary>
/// The numbers saved timesheets keep for the UI's columns, totals and rounding.
/// </summary>
public static class TimesheetModelExtensions
{
    /// <summary>
    /// Casts without a check, so any int yields a value, named or not.
    /// </summary>
    public static TotalTypeModel FromTotalByIntToModel(this int totalBy) => (TotalTypeModel)totalBy;

    public static int FromColumnTypeModelToId(this ColumnTypeModel column) => (int)column;

    /// <summary>
    /// Accepts a member name, case-sensitive, or its number as text; anything else throws.
    /// </summary>
    public static ColumnTypeModel FromStringIdToColumnTypeModel(this string id) => Enum.Parse<ColumnTypeModel>(id);

    public static int FromRoundingModelToInt(this RoundingOptionModel rounding) => (int)rounding;

    public static RoundingOptionModel FromRoundingIntToModel(this int rounding) => (RoundingOptionModel)rounding;
}
