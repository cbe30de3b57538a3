using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Shared.Models.Grouping;

/// <summary>
/// A common group's type and its key in lower case.
/// </summary>
public record CommonKey(ReportGroupType ReportGroupType, string Key);
