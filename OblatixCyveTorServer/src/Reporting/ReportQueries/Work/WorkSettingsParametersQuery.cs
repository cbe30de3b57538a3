/*
 * Positional record holding only user ids and a From/To date range.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public record WorkSettingsParametersQuery(
    int[] UserIds,
    DateOnly From,
    DateOnly To);
