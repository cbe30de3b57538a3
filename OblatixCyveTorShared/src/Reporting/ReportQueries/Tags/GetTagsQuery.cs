using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

/// <summary>
/// The tag time of the query's timelines from..to (days starting at the day start shift) on those
/// days of the week and hours of the day (all when not given), of the tag combinations that start
/// with StartTags (all when empty) and that the label filter lets through, by period.
/// </summary>
public record GetTagsQuery(
    DateOnly From,
    DateOnly To,
    DayOfWeek[]? DaysOfWeek,
    TimeOnlyHoursInterval? HoursOfDay,
    string StartTags,
    TagReportTotalBy TotalBy,
    TagLabelFilter LabelFilter,
    CommonReportQuery ReportQuery);
