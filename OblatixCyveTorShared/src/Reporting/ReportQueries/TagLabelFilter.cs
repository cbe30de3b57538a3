namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

/// <summary>
/// Which activities a report reads by a label (such as billable) among their tags.
/// </summary>
public record TagLabelFilter(string Label, TagLabelFilterType Type)
{
    public bool Matches(string[] tags) => Type switch
    {
        TagLabelFilterType.With => tags.Contains(Label, StringComparer.OrdinalIgnoreCase),
        TagLabelFilterType.Without => !tags.Contains(Label, StringComparer.OrdinalIgnoreCase),
        _ => true
    };
}
