namespace Oblatix.CyveTor.Shared.TimeSheet;

/// <summary>
/// Whether and how a timesheet's totals are rounded: to steps of Accuracy seconds; with
/// NeverRoundToZero a total with any time is at least one step.
/// </summary>
public record TimeSheetRounding(bool Enabled, int Accuracy, RoundingOption Type, bool NeverRoundToZero);
