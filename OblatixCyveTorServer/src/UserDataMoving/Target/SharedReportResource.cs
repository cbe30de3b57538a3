/*
 * Data object holding a shared report's id, hash, name, tag combinations and billable filter type.
 * Create fills each field one to one from a SharedReport.
 */
using Oblatix.CyveTor.Server.SharedReports;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class SharedReportResource
{
    public int Id { get; set; }

    public string? Hash { get; set; }
    public string? Name { get; set; }
    public string[]? TagCombinations { get; set; }
    public int BillableFilterType { get; set; }

    public static SharedReportResource Create(SharedReport sharedReport)
    {
        return new SharedReportResource
        {
            Id = sharedReport.Id,
            Hash = sharedReport.Hash,
            Name = sharedReport.Name,
            TagCombinations = sharedReport.TagCombinations,
            BillableFilterType = sharedReport.BillableFilterType,
        };
    }
}
