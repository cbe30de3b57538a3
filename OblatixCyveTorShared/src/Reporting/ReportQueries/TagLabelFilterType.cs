namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

/// <summary>
/// Which activities a label (such as billable) lets through: all, only those with it, or only
/// those without it.
/// </summary>
public enum TagLabelFilterType
{
    All = 0,
    With = 1,
    Without = 2
}
