namespace Oblatix.CyveTor.Shared.TimeSheet;

/// <summary>
/// How a timesheet's totals are rounded to the accuracy: to the nearest step, up (Top), down
/// (Bottom), or each to a step such that the rounded totals add up to the whole time rounded to
/// the nearest step (KeepSameTotal).
/// </summary>
public enum RoundingOption
{
    Nearest,
    Top,
    Bottom,
    KeepSameTotal
}
